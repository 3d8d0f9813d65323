/*
 * Plays one voice line at a time from a TextContainer, which pairs an audio clip with its subtitle
 * text, and shows that text on a subtitle canvas while the clip lasts. Every public Play method
 * routes through StartAudio. StartAudio stops any line still running and restores the subtitles
 * before starting the next, so a new event always interrupts the old line.
 */
using UnityEngine;
using TMPro;
using SYNEDOR.Dorvarel.UI;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class MediMiniGameAudioController : MonoBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private GameObject _subtitleCanvas;
        [SerializeField] private TextMeshProUGUI _subtitlesText;

        [Header("Audio and Text")]
        [SerializeField] private TextContainer _standbyAudio;
        [SerializeField] private TextContainer _patientSelectionAudio;
        [SerializeField] private TextContainer _pillCollectionAudio;
        [SerializeField] private TextContainer _collectionCompletedAudio;
        [SerializeField] private TextContainer _wrongPillCollectedAudio;
        [SerializeField] private TextContainer _stoppedAudio;

        [Header("UI")]
        [SerializeField] private bool _showSubtitles = true;

        /// <summary>
        /// Holds the subtitle text that was on screen before the current line; it is written back
        /// when the line ends or is interrupted.
        /// </summary>
        private string _subtitlesDefaultText;

        /// <summary>
        /// Non-null only while a line is playing; PlayAudio clears it at the end, which is how
        /// StartAudio knows whether an interruption is needed.
        /// </summary>
        private Coroutine _audioCoroutine;

        #region Audio / Subtitles

        private void StartAudio(TextContainer container)
        {
            if (_audioCoroutine != null)
            {
                _audioSource.Stop();
                StopCoroutine(_audioCoroutine);
                ResetSubtitles();
            }
            _audioCoroutine = StartCoroutine(PlayAudio(container));
        }

        private System.Collections.IEnumerator PlayAudio(TextContainer container)
        {
            // Waits one frame, so stopping an interrupted clip and starting the new one happen on
            // different frames.
            yield return null;
            _audioSource.PlayOneShot(container.Audio);

            if (_showSubtitles)
            {
                SetupSubtitles(container);
            }

            // The wait matches the clip length, so the subtitles are hidden as the clip ends.
            yield return new WaitForSeconds(container.Audio.length);

            _audioCoroutine = null;

            if (_showSubtitles)
            {
                ResetSubtitles();
            }
        }

        private void SetupSubtitles(TextContainer container)
        {
            _subtitlesDefaultText = _subtitlesText.text;
            _subtitleCanvas.SetActive(true);
            _subtitlesText.text = container.Text;
        }

        private void ResetSubtitles()
        {
            // Before any line has set up subtitles there is no default yet, and the text stays.
            _subtitlesText.text = _subtitlesDefaultText ?? _subtitlesText.text;
            _subtitleCanvas.SetActive(false);
        }

        #endregion

        #region Public Interface

        public void PlayStandbyAudio()
        {
            StartAudio(_standbyAudio);
        }

        public void PlayPatientSelectionAudio()
        {
            StartAudio(_patientSelectionAudio);
        }

        public void PlayPillCollectionAudio()
        {
            StartAudio(_pillCollectionAudio);
        }

        public void PlayCollectionCompletedAudio()
        {
            StartAudio(_collectionCompletedAudio);
        }

        public void PlayWrongPillAudio()
        {
            StartAudio(_wrongPillCollectedAudio);
        }

        public void PlayStoppedAudio()
        {
            StartAudio(_stoppedAudio);
        }

        #endregion
    }
}

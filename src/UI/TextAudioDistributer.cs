/*
 * Shows a TextContainer's text in a TextMeshPro field and plays its audio clip on request. Call
 * ChangeTextContainer before PlayAudio, because PlayAudio reads the container stored there.
 * OnValidate reports missing references in the Editor.
 */
using TMPro;
using UnityEngine;

namespace SYNEDOR.Dorvarel.UI
{
    public class TextAudioDistributer : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _textDisplay;
        [SerializeField]
        private AudioSource _audioSource;

        private TextContainer _currentTextContainer;

        public void ChangeTextContainer(TextContainer textContainer)
        {
            _currentTextContainer = textContainer;
            _textDisplay.text = _currentTextContainer.Text;
        }

        public void PlayAudio()
        {
            if(_currentTextContainer.Audio == null)
            {
                Debug.LogWarning("Cannot play audio. AudioClip is missing!");
                return;
            }
            // PlayOneShot lets repeated calls overlap instead of restarting the clip.
            _audioSource.PlayOneShot(_currentTextContainer.Audio);
        }

        private void OnValidate()
        {
            if(_textDisplay == null)
            {
                Debug.LogError($"TextAudioDistributer \"{name}\" needs to be connected to a TextMeshProUGUI component.");
            }
        
            if(_audioSource == null)
            {
                Debug.LogError($"TextAudioDistributer \"{name}\" needs to be connected to an AudioSource component.");
            }
        }
    }
}

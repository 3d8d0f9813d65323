/*
 * Plays the mini-game's sound clips through one AudioSource, one clip at a time. A request made
 * while a clip is still playing is dropped, not queued, and the busy flag clears after the clip's
 * length.
 */
using System.Collections;

using UnityEngine;

namespace SYNEDOR.Dorvarel.MiniGames
{
    public class LabAudioController : MonoBehaviour
    {
        [SerializeField]
        private AudioSource _audioSource;

        [Header("Audios")]
        [SerializeField]
        private AudioClip _pathBlockedAudio;
        [SerializeField]
        private AudioClip _collisionAudio;
        [SerializeField]
        private AudioClip _levelCompletedAudio;


        /// <summary>
        /// Set in PlayAudio and cleared by the coroutine after the clip's length.
        /// </summary>
        private bool _audioPlaying;

        public void PlayPathBlockedAudio()
        {
            PlayAudio(_pathBlockedAudio);
        }

        public void PlayCollisionAudio()
        {
            PlayAudio(_collisionAudio);
        }

        public void PlayLevelCompletedAudio()
        {
            PlayAudio(_levelCompletedAudio);
        }

        private void PlayAudio(AudioClip audio)
        {
            if (_audioPlaying)
            {
                return;
            }

            _audioPlaying = true;
            StartCoroutine(AudioPlayingCoroutine(audio));
        }

        private IEnumerator AudioPlayingCoroutine(AudioClip audio)
        {
            _audioSource.PlayOneShot(audio);

            // Waits the clip's full length, so for example a 1.5 s collision sound blocks every
            // other clip for 1.5 s.
            yield return new WaitForSeconds(audio.length);

            _audioPlaying = false;
        }
    }
}

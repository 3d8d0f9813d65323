/*
 * Plays random clips while the player walks. Each frame during walking, once the scheduled time
 * has passed, a random clip plays and the next start is set to after its end plus a gap.
 */
using SYNEDOR.Dorvarel.Navigation;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class MoveAudioAction : PlayerMoveActionController
    {
        [SerializeField] private AudioClip[] _audioClips;
        [SerializeField, Range(0.0f, 5.0f)] private float _clipDelay = 0.0f;

        private AudioSource _audioSource;
        private float _nextStartTime;
        private bool _isWalking;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!_isWalking) { return; }

            if (Time.time < _nextStartTime) { return; }

            var clip = _audioClips[Random.Range(0, _audioClips.Length)];
            _audioSource.PlayOneShot(clip);

            // A 1.5 s clip with _clipDelay 0.5 schedules the next clip 2 s later.
            _nextStartTime = Time.time + clip.length + _clipDelay;

        }

        public override void SetWalk(bool walking)
        {
            _isWalking = walking;

            if (!walking)
            {
                // Stopping the source cuts off the clip in progress when walking ends.
                _audioSource.Stop();
            }
        }
    }
}

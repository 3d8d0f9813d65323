/*
 * Stands in for Unity's audio and animation components (AudioSource, AudioClip, Animator), not
 * Unity's code. No sound is made: a source is playing until its clip's length has passed. No clip
 * is animated: an Animator keeps its parameters.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private double _endTime;

        public AudioClip clip;
        public bool loop;

        public bool isPlaying => _playing && (loop || Time.Now < _endTime);

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            _playing = true;
            _endTime = Time.Now + clip.length;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            _endTime = isPlaying ? Math.Max(_endTime, Time.Now + oneShot.length) : Time.Now + oneShot.length;
            _playing = true;
        }

        public void Stop()
        {
            _playing = false;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _parameters = new();

        public void SetBool(string name, bool value) => _parameters[name] = value;

        /// <summary>Also reads a trigger, which stays set since no clip consumes it.</summary>
        public bool GetBool(string name) => _parameters.TryGetValue(name, out bool value) && value;

        public void SetTrigger(string name) => _parameters[name] = true;
    }
}

/*
 * A countdown timer that advances only when its owner calls Tick, usually with each frame's delta
 * time. Start arms it, and once the accumulated time reaches the countdown it stops itself and
 * raises OnTimerCompleted once. Pause keeps the elapsed time, while Stop also clears it.
 */
using System;
using UnityEngine;

namespace SYNEDOR.Dorvarel.Utility
{
    public class Timer
    {
        /// <summary>
        /// Starts with an empty delegate, so invoking it never needs a null check.
        /// </summary>
        public event Action OnTimerCompleted = delegate { };

        private float _countdownTime;
        private float _currentTime;
        private bool _running;

        public Timer(float initialTime)
        {
            _countdownTime = initialTime;
            _currentTime = 0f;
            _running = false;
        }

        public void Start()
        {
            _running = true;
        }

        public void Pause()
        {
            _running = false;
        }

        public void Stop()
        {
            _running = false;
            Reset();
        }

        public void Reset()
        {
            _currentTime = 0f;
        }

        /// <summary>
        /// Clears the elapsed time and sets a new length but keeps the running flag, so a running
        /// timer goes on against the new length.
        /// </summary>
        public void Reset(float countdownTimer)
        {
            Reset();
            _countdownTime = countdownTimer;
        }

        public void Tick(float deltaTime)
        {
            if (!_running) 
            {
                return;
            }

            _currentTime += deltaTime;

            if (_currentTime >= _countdownTime)
            {
                _running = false;
                OnTimerCompleted();
            }
        }

        public string GetProgressString()
        {
            return $"Timer (running={_running}): {_currentTime} of {_countdownTime} completed.";
        }
    }
}

/*
 * The utility rules that many jobs rest on: the countdown Timer and Vector3Extension.With.
 */
using SYNEDOR.Dorvarel.Utility;
using UnityEngine;
using Xunit;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Tests the countdown Timer and the Vector3 With extension directly, without the hosted world.
    /// The timer tests pass explicit elapsed seconds to Tick and count OnTimerCompleted calls. This
    /// shows when time adds up, when it is kept or cleared, and that completion fires once per run.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void TimerAdvancesOnlyWhileStartedAndFiresOnceWhenTheTimeIsReached()
        {
            var timer = new Timer(1f);
            int fired = 0;
            timer.OnTimerCompleted += () => fired++;

            // Ticks before Start add no time: 5 s here does not fire a 1 s timer.
            timer.Tick(5f);
            Assert.Equal(0, fired);

            timer.Start();
            timer.Tick(0.5f);
            Assert.Equal(0, fired);
            // The two halves add up to exactly 1.0, and reaching the length fires.
            timer.Tick(0.5f);
            Assert.Equal(1, fired);

            // It stopped itself: further ticks do nothing.
            timer.Tick(5f);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void TimerPauseKeepsTheElapsedTimeAndStopClearsIt()
        {
            var timer = new Timer(1f);
            int fired = 0;
            timer.OnTimerCompleted += () => fired++;

            timer.Start();
            // Pause keeps the 0.75 s already counted, so after Start 0.25 s more completes it.
            timer.Tick(0.75f);
            timer.Pause();
            timer.Tick(5f);
            timer.Start();
            timer.Tick(0.25f);
            Assert.Equal(1, fired);

            var stopped = new Timer(1f);
            stopped.OnTimerCompleted += () => fired++;
            stopped.Start();
            stopped.Tick(0.75f);
            // Stop clears the count, so 0.25 s after restarting does not fire, and 0.25 + 0.75
            // does.
            stopped.Stop();
            stopped.Tick(5f);
            stopped.Start();
            stopped.Tick(0.25f);
            Assert.Equal(1, fired);
            stopped.Tick(0.75f);
            Assert.Equal(2, fired);
        }

        [Fact]
        public void TimerResetWithALengthKeepsTheRunningFlag()
        {
            var timer = new Timer(1f);
            int fired = 0;
            timer.OnTimerCompleted += () => fired++;

            timer.Start();
            timer.Tick(0.75f);
            // Reset clears the 0.75 s and sets a length of 2 s but keeps the timer running. 1.5 s
            // does not fire, and 1.5 + 0.5 = 2 does.
            timer.Reset(2f);
            timer.Tick(1.5f);
            Assert.Equal(0, fired);
            timer.Tick(0.5f);
            Assert.Equal(1, fired);

            var idle = new Timer(1f);
            idle.OnTimerCompleted += () => fired++;
            // Resetting a timer that was never started does not start it, so 1 s passes without
            // firing.
            idle.Reset(0.5f);
            idle.Tick(1f);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void WithKeepsTheComponentsGivenAsNull()
        {
            var vector = new Vector3(1, 2, 3);

            // Only the components passed as arguments are replaced, and calling With with no
            // arguments gives back an equal vector.
            Assert.Equal(new Vector3(1, 5, 3), vector.With(y: 5));
            Assert.Equal(new Vector3(7, 2, 9), vector.With(x: 7, z: 9));
            Assert.Equal(vector, vector.With());
        }
    }
}

/*
 * Checks the countdown text MergeTimerDisplay writes into a Text on the same object: both display
 * modes, the count down driven by engine frames, the finish callback, and killing the timer.
 */
using Merge;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MergeFight.Tests {
    public class MergeTimerDisplayTests {
        private readonly MergeTimerDisplay _timer;
        private readonly Text _text;

        public MergeTimerDisplayTests() {
            Engine.Reset();
            var go = new GameObject("Timer");
            _timer = go.AddComponent<MergeTimerDisplay>();
            _text = go.AddComponent<Text>();
        }

        [Fact]
        public void DigitalModeShowsHoursMinutesAndSecondsAtOnce() {
            _timer.SetTimer(3725, _text, MergeTimerDisplay.DisplayMode.digital);

            // 3725 seconds is 1 hour, 2 minutes and 5 seconds.
            Assert.Equal("01:02:05", _text.text);
        }

        /// <summary>
        /// 5460 seconds is 1 h 31 min exactly; from an hour up the seconds are left out, below it
        /// minutes and seconds show.
        /// </summary>
        [Theory]
        [InlineData(5460, "1h 31min")]
        [InlineData(125, "2min 5s")]
        public void LabeledModeShowsHoursFromAnHourUp(float seconds, string shown) {
            _timer.SetTimer(seconds, _text, MergeTimerDisplay.DisplayMode.labeled);

            Assert.Equal(shown, _text.text);
        }

        [Fact]
        public void TheCountdownRunsDownToZeroAndCallsBackOnce() {
            int finished = 0;
            _timer.SetTimer(3, _text, MergeTimerDisplay.DisplayMode.digital, () => finished++);

            Engine.Run(0.6f);
            // 3 seconds less 0.6 leaves 2.4, shown as 2, so whole seconds are rounded down.
            Assert.Equal("00:00:02", _text.text);
            Assert.Equal(0, finished);

            Engine.Run(3);
            Assert.Equal("00:00:00", _text.text);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void TheCountdownRunsOnRealTimeWhileTheGameIsPaused() {
            int finished = 0;
            Time.timeScale = 0;
            // With the time scale at 0 the timer still finishes, so it counts in unscaled time.
            _timer.SetTimer(1, _text, MergeTimerDisplay.DisplayMode.digital, () => finished++);

            Engine.Run(1.5f);

            Assert.Equal(1, finished);
        }

        [Fact]
        public void ATimerStartedWhenTheLastOneFinishesCanStillBeKilled() {
            // The finish callback starts a second timer; KillTimer must stop that one too and
            // clear the text.
            _timer.SetTimer(1, _text, MergeTimerDisplay.DisplayMode.digital, () => _timer.SetTimer(5, _text, MergeTimerDisplay.DisplayMode.digital));
            Engine.Run(1.5f);

            _timer.KillTimer();
            Engine.Run(1);

            Assert.Equal(string.Empty, _text.text);
        }

        [Fact]
        public void KillingTheTimerClearsItAndSkipsTheCallback() {
            int finished = 0;
            _timer.SetTimer(1, _text, MergeTimerDisplay.DisplayMode.digital, () => finished++);

            _timer.KillTimer();
            Engine.Run(2);

            Assert.Equal(string.Empty, _text.text);
            Assert.Equal(0, finished);
        }
    }
}

/*
 * Counts a given number of seconds down in unscaled real time, writing the whole seconds left to a
 * Text every quarter second, either as labeled hours, minutes and seconds or as HH:MM:SS, then
 * runs an optional finish handler. SetTimer stores the settings and starts the coroutine only when
 * the object is active in the hierarchy. Disabling or destroying the object stops the coroutine
 * and drops the handler, so an interrupted timer neither resumes nor fires it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Merge;
using System;

namespace Merge
{
    public class MergeTimerDisplay : MonoBehaviour
    {
        public enum DisplayMode { digital, labeled }

        private Coroutine _timerCoroutine;

        private float _totalSecsToLast;


        private Text _timeDisplay;
        private DisplayMode _displayMode;
        private string _prefix;

        private Action _onFinishedHandler;

        public void OnDisable()
        {
            KillTimerCoroutine();
            _onFinishedHandler = null;
        }

        public void OnDestroy()
        {
            KillTimerCoroutine();
            _onFinishedHandler = null;
        }

        public void SetTimer(float forSeconds, Text timeDisplay, DisplayMode mode, Action onFinished = null, string prefix = "")
        {
            _totalSecsToLast = forSeconds;
            _timeDisplay = timeDisplay;
            _displayMode = mode;
            _onFinishedHandler = onFinished;
            _prefix = prefix;

            if (gameObject.activeInHierarchy)
            {
                _timerCoroutine = StartCoroutine(UpdateTimer());
            }

        }

        public void KillTimer()
        {
            KillTimerCoroutine();

            if (_timeDisplay != null)
            {
                _timeDisplay.text = string.Empty;
            }
        }


        private IEnumerator UpdateTimer()
        {
            // StartCoroutine runs this body up to its first yield before SetTimer stores the new
            // handle, so this call stops the previous timer, not the new one.
            KillTimerCoroutine();

            float startTime = Time.unscaledTime;

            float timeSinceStart;

            do
            {
                timeSinceStart = Time.unscaledTime - startTime;
                if (timeSinceStart < _totalSecsToLast)
                {
                    // The cast truncates, so 9.7 s left shows 9.
                    DisplayTimeLeft((int)(_totalSecsToLast - timeSinceStart));
                }
                else
                {
                    DisplayTimeLeft(0);
                }
                // After showing 0 the loop waits one more tick, so the handler runs about 0.25 s
                // later; a duration of 0 or less shows 0 once and finishes on the next tick.
                yield return new WaitForSecondsRealtime(0.25f);
            } while (timeSinceStart < _totalSecsToLast);

            // Cleared first, so a timer that the handler starts keeps its handle.
            _timerCoroutine = null;

            _onFinishedHandler?.Invoke();
        }

        private void DisplayTimeLeft(int timeLeftSeconds)
        {
            if (_timeDisplay == null)
            {
                return;
            }

            // Labeled mode shows 3725 s as 1h 2min and 125 s as 2min 5s; the {00} placeholders add
            // no zero padding.
            if (_displayMode == DisplayMode.labeled)
            {
                // Hours are shown from one hour up; exactly 3600 s shows as "1h 0min".
                if (timeLeftSeconds / 3600F >= 1F)
                    _timeDisplay.text = _prefix + string.Format("{00}", (timeLeftSeconds / 3600)) + "h " + string.Format("{00}", (timeLeftSeconds / 60 % 60)) + "min";
                else
                    _timeDisplay.text = _prefix + string.Format("{00}", (timeLeftSeconds / 60 % 60)) + "min " + string.Format("{00}", (timeLeftSeconds % 60)) + "s";
            }
            else if (_displayMode == DisplayMode.digital)
            {
                // Digital mode shows 3725 s as 01:02:05.
                _timeDisplay.text = _prefix + string.Format("{0:00}:{1:00}:{2:00}", (timeLeftSeconds / 3600), (timeLeftSeconds / 60 % 60), (timeLeftSeconds % 60));
            }
        }


        private void KillTimerCoroutine()
        {
            if (_timerCoroutine != null)
            {
                StopCoroutine(_timerCoroutine);
            }

            _timerCoroutine = null;
        }

    }

}

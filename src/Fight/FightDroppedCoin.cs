/*
 * Animates one dropped coin in three phases: a fall from its start point to a landing point, a
 * wait, and a flight to a target with position and scale curves, after which it credits gold and
 * hides. SetupDroppedCoin starts the sequence and registers the coin with the fight manager;
 * Finished unregisters it. ForceLastFlight, called when the pointer touches the coin, skips what
 * remains of the fall and the wait. ForceFinished ends everything at once. The _used flag makes
 * sure each setup credits gold once only, however the coin ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fight {

    public class FightDroppedCoin : MonoBehaviour {

        [SerializeField]
        private AnimationCurve _FallingXCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField]
        private AnimationCurve _FallingYCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField]
        private AnimationCurve _FlyPosCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField]
        private AnimationCurve _FlyScaleCurve = AnimationCurve.Linear(0, 1, 1, 1);

        private double _amount;
        /// <summary>
        /// True until setup, so Finished does nothing on a coin that was never launched.
        /// </summary>
        private bool _used = true;

        private Vector3 _startScale;
        private Vector3 _from;

        private IEnumerator _flyCoroutine;
        private bool _forceFlight;

        public void SetupDroppedCoin(Vector3 startPos, Vector3 landingPos, Vector3 targetPos, double amount, float landingTime, float delay, float flyingTime) {

            // Cleared so that a forced flight from the last use does not skip this fall.
            _forceFlight = false;
            transform.position = startPos;
            _amount = amount;
            _used = false;
            gameObject.SetActive(true);

            if (_flyCoroutine != null) {
                StopCoroutine(_flyCoroutine);
            }
            _flyCoroutine = FlyCoroutine(startPos, landingPos, targetPos, landingTime, delay, flyingTime);
            StartCoroutine(_flyCoroutine);

            GameLogic.CurrentFightManager.FightDroppedCoinReady(this);
        }

        private IEnumerator FlyCoroutine(Vector3 startPos, Vector3 landingPos, Vector3 targetPos, float landingTime, float delay, float flyingTime) {

            // Recorded when the coroutine starts, so later scaling is relative to the prefab's
            // scale and Finished can restore it.
            _startScale = transform.localScale;
            transform.localScale = _startScale * _FlyScaleCurve.Evaluate(0);

            float t = 0;
            float eval = 0;
            // Only X and Y follow the curves; Z keeps the start value. A landingTime of 0.5 s at
            // 0.02 s per frame takes 25 frames.
            do {
                t += Time.deltaTime;
                eval = t / landingTime;
                Vector3 currentPos = transform.position;
                currentPos.x = Mathf.LerpUnclamped(startPos.x, landingPos.x, _FallingXCurve.Evaluate(eval));
                currentPos.y = Mathf.LerpUnclamped(startPos.y, landingPos.y, _FallingYCurve.Evaluate(eval));
                transform.position = currentPos;
                yield return null;
            } while (eval < 1 && !_forceFlight);

            if (!_forceFlight) {
                t = 0;
                while (t < delay && !_forceFlight) {
                    t += Time.deltaTime;
                    yield return null;
                }
            }

            // The flight starts from wherever the coin is now, which may be partway through the
            // fall.
            t = 0;
            eval = 0;
            _from = transform.position;
            do {

                t += Time.deltaTime;
                eval = t / flyingTime;
                // Vector3.Lerp clamps, so here the curve cannot overshoot the target, unlike the
                // unclamped fall.
                transform.position = Vector3.Lerp(_from, targetPos, _FlyPosCurve.Evaluate(eval));
                transform.localScale = _startScale * _FlyScaleCurve.Evaluate(eval);
                yield return null;
            } while (eval < 1.0f);

            Finished(false);

            yield return null;
        }

        /// <summary>
        /// Ends the coin without finishing the flight; Finished still credits the gold.
        /// </summary>
        public void ForceFinished() {
            if (_flyCoroutine != null) {
                StopCoroutine(_flyCoroutine);
            }
            Finished(true);
        }

        private void Finished(bool forced) {
            if (!_used) {
                _used = true;

                // The amount is scaled by two upgrade multipliers, e.g. 10 × 1.5 × 2 = 30 gold.
                GameLogic.AddGold(_amount * ProgressInfo.GetUpgrade("UPGRADE_MONEYINGAMEMOD").CurrentUpgradeValue * ProgressInfo.GetUpgrade("UPGRADE_MONEYALLMOD").CurrentUpgradeValue, true, true);
                GameLogic.CurrentFightManager.FightDroppedCoinDone(this);
                // Restores the recorded scale so the next launch starts from it rather than from
                // the curve's last value.
                transform.localScale = _startScale;
                gameObject.SetActive(false);
            }
        }

        public void ForceLastFlight() {
            _forceFlight = true;
        }
    }
}

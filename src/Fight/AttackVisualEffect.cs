/*
 * Moves an attack effect from a start point to a target point over a fixed flight time, then
 * reports the hit to the fight manager and hides itself. SetupProjectile must run first, since it
 * records the scale that every later launch restores. Each launch picks one random set of per-axis
 * curves, and these shape the path. The hit can come either from the end of the flight coroutine
 * or from an animator event relayed through AttackVisualEffectAnimatorEvents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fight {

    public class AttackVisualEffect : MonoBehaviour {

        /// <summary>
        /// Advanced by a tiny step right after activation so that its pose applies at once.
        /// </summary>
        [SerializeField]
        private Animator _Animator;

        [SerializeField]
        private float _FlightDuration = 0.15f;
        [SerializeField]
        private Vector3AnimationCurve[] _AnimationCurves;

        private Vector3 _originalScale;
        private Vector3 _scale;

        private Vector3 _startPos;
        private Vector3 _targetPos;
        private IEnumerator _projectileFlightCoroutine;
        private int _currentRngCurve;

        /// <summary>
        /// Deactivating the object also stops the running flight coroutine, so a hit reported by an
        /// animator event ends the flight early.
        /// </summary>
        public void AttackHit() {
            GameLogic.CurrentFightManager.WeaponHit();
            gameObject.SetActive(false);
        }

        public void SetupProjectile(Transform parent) {
            transform.SetParent(parent, true);
            // Until this runs, _originalScale is Vector3.zero, so a launch would shrink the effect
            // to nothing.
            _originalScale = transform.localScale;
        }
        public void SetupAttackVisualEffect(Vector3 startPos, Vector3 targetPos) {
            _startPos = startPos;
            _targetPos = targetPos;

            transform.position = startPos;
            transform.LookAt(targetPos, Vector3.back);

            transform.localScale = _originalScale;
               
            gameObject.SetActive(true);
            _Animator.Update(0.001f);

            _currentRngCurve = Random.Range(0, _AnimationCurves.Length);

            // Stops a previous flight so that two coroutines never fight over the position.
            if (_projectileFlightCoroutine != null) {
                StopCoroutine(_projectileFlightCoroutine);
            }
            _projectileFlightCoroutine = ProjectileFlightCoroutine(_startPos, _targetPos, _FlightDuration);
            StartCoroutine(_projectileFlightCoroutine);
        }

        private IEnumerator ProjectileFlightCoroutine(Vector3 startPos, Vector3 targetPos, float flightTime) {

            float t = 0.0f;
            float eval = 0.0f;
            // A do-while, so at least one frame moves; with 0.15 s at 60 fps (about 0.0167 s per
            // frame), eval reaches 1 after about 9 frames.
            do {

                t += Time.deltaTime;
                eval = t / flightTime;

                Vector3 currentPos = transform.position;
                // LerpUnclamped lets curve values outside 0..1 overshoot or arc past the straight
                // segment.
                currentPos.x = Mathf.LerpUnclamped(startPos.x, targetPos.x, _AnimationCurves[_currentRngCurve].X.Evaluate(eval));
                currentPos.y = Mathf.LerpUnclamped(startPos.y, targetPos.y, _AnimationCurves[_currentRngCurve].Y.Evaluate(eval));
                currentPos.z = Mathf.LerpUnclamped(startPos.z, targetPos.z, _AnimationCurves[_currentRngCurve].Z.Evaluate(eval));

                transform.position = currentPos;
                yield return null;
            } while (eval < 1.0f);

            AttackHit();
        }
    }
}

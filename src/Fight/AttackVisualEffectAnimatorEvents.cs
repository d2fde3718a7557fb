/*
 * Hands a hit animation event on to its AttackVisualEffect.
 */
using UnityEngine;

namespace Fight {
    public class AttackVisualEffectAnimatorEvents : MonoBehaviour {

        [SerializeField]
        private AttackVisualEffect _target;

        public void Evt_AttackHit() {
            _target.AttackHit();
        }
    }
}

/*
 * Relays animation events from an enemy's animator to EnemyAppearance and to the fight manager.
 */
using UnityEngine;

namespace Fight {
    public class EnemyAppearanceAnimatorEvents : MonoBehaviour {

        [SerializeField]
        private Animator _MainAnimator;
        [SerializeField]
        private EnemyAppearance _Target;

        public void Evt_WalkInFinished() {
            _Target.EnemyWalkInFinished();
        }

        /// <summary>
        /// Sent straight to the fight manager instead of through EnemyAppearance.
        /// </summary>
        public void Evt_DeathFinished() {
            GameLogic.CurrentFightManager.EnemyDeathAnimationFinished();
        }
    }
}

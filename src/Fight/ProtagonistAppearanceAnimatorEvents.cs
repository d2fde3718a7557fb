using UnityEngine;

namespace Fight
{
    // animator events, we cannot use monoscripts directly here
    // as the animator script is inside a child gameobject
    // so we need another script to catch those
    // they just relay everything to ProtagonistAppearance.cs
    public class ProtagonistAppearanceAnimatorEvents : MonoBehaviour
    {
        /// <summary>
        /// Sits on the animated child object so its events reach this script and get relayed on.
        /// </summary>
        [SerializeField]
        private Animator _MainAnimator;
        [SerializeField]
        private ProtagonistAppearance _Target;

        // triggered when auto attack animation reaches attacking part
        public void Evt_AutoAttackAnimationShoot()
        {
            // Fired mid-clip, at the hit frame, and reported to the fight manager.
            GameLogic.CurrentFightManager.AutoAttackAnimationFinished();
        }

        // triggered when auto attack animation has finished
        public void Evt_AutoAttackAnimationFinished()
        {
            // Fired at the end of the clip; clears the Attack flag.
            _Target.AutoAttackAnimationFinished();
        }
    }
}

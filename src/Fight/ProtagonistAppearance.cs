/*
 * Drives the protagonist's Animator. An attack picks a random clip index and sets the Attack flag,
 * which the animator-event relay later clears. Manual attacks also build an energy value that
 * decays over time and feeds the hair parameters every frame. The component also swaps the
 * hand-held weapon model and exposes the projectile spawn transforms.
 */
using UnityEngine;

namespace Fight
{
    // handles protagonist appearance and animations
    public class ProtagonistAppearance : MonoBehaviour
    {
        [SerializeField]
        private Animator _MainAnimator;
        [SerializeField]
        private Transform _WeaponParent;
        [SerializeField]
        private Transform _ProjectileSpawnParent;
        [SerializeField]
        private Transform _ProjectileStartPos;

        private ProtagonistWeaponAppearance _currentWeapon;

        /// <summary>
        /// Exclusive upper bound for the random clip index, so the default 5 yields 0 to 4.
        /// </summary>
        [SerializeField]
        private int _RandomAttackAnimationsCount = 5;

        [SerializeField]
        private float _EnergyPerAttack = 0.25f;
        [SerializeField]
        private float _EnergyDownPerSecond = 0.8f;
        [SerializeField]
        private float _EnergyLerpMod = 4;
        /// <summary>
        /// The target jumps on each attack and decays linearly; the current value eases toward it
        /// and is what the Animator receives.
        /// </summary>
        private float _energyPowerTarget;
        private float _energyPowerCurrent;

        private Vector3 _energyRingScale = Vector3.zero;

        public Transform ProjectileSpawnParent { get { return _ProjectileSpawnParent; } }
        public Transform ProjectileStartPos { get { return _ProjectileStartPos; } }

        // start attack animation
        public void Attack()
        {
            // The Animator reads "Random" to choose among the attack clips; this picks one of them.
            _MainAnimator.SetInteger("Random", Random.Range(0, _RandomAttackAnimationsCount));
            _MainAnimator.SetBool("Attack", true);

            // Five quick attacks would reach 1.25, which is clamped to 1.2; at 0.8 per second that
            // decays to zero in 1.5 seconds.
            _energyPowerTarget += _EnergyPerAttack;
            if (_energyPowerTarget > 1.2f)
                _energyPowerTarget = 1.2f;
        }

        private void Update()
        {
            if (_energyPowerTarget > 0)
            {
                _energyPowerTarget = Mathf.MoveTowards(_energyPowerTarget, 0.0f, Time.deltaTime * _EnergyDownPerSecond);
            }

            // Lerping by a per-frame fraction gives smooth exponential easing, so the hair lags
            // behind bursts of attacks.
            _energyPowerCurrent = Mathf.Lerp(_energyPowerCurrent, _energyPowerTarget, Time.deltaTime * _EnergyLerpMod);

            _MainAnimator.SetFloat("HairHeight", _energyPowerCurrent);
            _MainAnimator.SetFloat("HairWind", _energyPowerCurrent);
        }

        // respawn weapon; weapon is a hand held thingy to show you have new weapon
        public void RespawnWeapon(GameObject weapon)
        {
            // The old weapon's particles are stopped and its object lives five more seconds, so
            // they fade out instead of vanishing.
            if (_currentWeapon != null)
            {
                _currentWeapon.TurnOff();
                Destroy(_currentWeapon.gameObject, 5);
            }

            // The weapon is parented with worldPositionStays false and then zeroed, so the prefab
            // sits exactly at the hand anchor.
            _currentWeapon = Instantiate(weapon, _WeaponParent, false).GetComponent<ProtagonistWeaponAppearance>();
            _currentWeapon.transform.localPosition = Vector3.zero;
            _currentWeapon.transform.localRotation = Quaternion.identity;
        }

        // start auto attack animation
        public void StartAutoAttackAnimation()
        {
            _MainAnimator.SetInteger("Random", Random.Range(0, _RandomAttackAnimationsCount));
            _MainAnimator.SetBool("Attack", true);
        }
        // end auto attack animation
        public void AutoAttackAnimationFinished()
        {
            _MainAnimator.SetBool("Attack", false);
        }
    }
}

/*
 * Drives an enemy's visuals: animator triggers for walk-in, damage and death, and a fixed pool of
 * damage floaters reused in turn. Awake builds the pool before the first OnEnable, which hides
 * every floater and resets the damage animation each time the enemy reappears. The fight manager
 * learns that the walk-in is done through EnemyWalkInFinished, which the animator events component
 * calls. The targets for projectiles and hit particles are exposed for other fight code to aim at.
 */
using UnityEngine;

namespace Fight {
    public class EnemyAppearance : MonoBehaviour {

        /// <summary>
        /// Pool size; a sixth damage number in quick succession reuses the slot of the first, even
        /// if it is still visible.
        /// </summary>
        public const int DAMAGE_FLOATER_MAX = 5;

        [SerializeField]
        private Animator _MainAnimator;
        [SerializeField]
        private int _DamageFloaterAnimationTypeMax = 4;

        [SerializeField]
        private Transform _HealthBarParent;
        [SerializeField]
        private GameObject _DamageFloaterPrefab;
        [SerializeField]
        private Transform _DamageFloaterParent;
        [SerializeField]
        private Transform _ProjectileTarget;
        [SerializeField]
        private Transform _HitParticleTarget;

        private EnemyScriptable _encounter;

        private DamageFloater[] _damageFloater;
        private int _damageFloaterCount;


        public Animator MainAnimator {
            get { return _MainAnimator; }
        }
        public Transform ProjectileTarget {
            get { return _ProjectileTarget; }
        }
        public Transform HitParticleTarget {
            get { return _HitParticleTarget; }
        }

        private void Awake() {
            
            _damageFloater = new DamageFloater[DAMAGE_FLOATER_MAX];
            for (int i = 0; i < DAMAGE_FLOATER_MAX; i++) {
                _damageFloater[i] = Instantiate(_DamageFloaterPrefab, _DamageFloaterParent, false).GetComponent<DamageFloater>();
                _damageFloater[i].gameObject.SetActive(false);
            }

        }

        private void OnEnable() {

            for (int i = 0; i < DAMAGE_FLOATER_MAX; i++) {
                _damageFloater[i].gameObject.SetActive(false);
            }

            // Firing Damage and then ResetDamage returns the animator to its normal state after a
            // previous fight.
            _MainAnimator.SetTrigger("Damage");
            _MainAnimator.SetTrigger("ResetDamage");
        }

        public void WalkIn() {
            MainAnimator.SetTrigger("WalkIn");
        }
        /// <summary>
        /// Advances the animator a short step so that a trigger takes effect without waiting a
        /// frame.
        /// </summary>
        public void ForceAnimatorUpdate() {
            MainAnimator.Update(0.01f);
        }
        public void EnemyWalkInFinished() {
            GameLogic.CurrentFightManager.EnemyWalkInFinished();
        }

        public void SetEncounter(EnemyScriptable encounter) {
            _encounter = encounter;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Round robin over the pool: with _damageFloaterCount at 4, slot 4 is used, the count
        /// becomes 5 and wraps to 0.
        /// </summary>
        public void SendDamageFloater(double damage, Color color) {

            // Random.Range with ints excludes the maximum, so a maximum of 4 gives variants 0 to
            // 3.
            _damageFloater[_damageFloaterCount].SetupDamageFloater(damage, color, UnityEngine.Random.Range(0, _DamageFloaterAnimationTypeMax));
            _damageFloaterCount += 1;
            if (_damageFloaterCount >= _damageFloater.Length) {
                _damageFloaterCount = 0;
            }

        }

        public void DamageAnimation() {
            _MainAnimator.SetTrigger("Damage");
        }

        /// <summary>
        /// Damage is set together with Death, so both triggers are pending for the animator.
        /// </summary>
        public void DeathAnimation() {
            _MainAnimator.SetTrigger("Damage");
            _MainAnimator.SetTrigger("Death");
        }
    }
}

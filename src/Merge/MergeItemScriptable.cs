/*
 * Holds the tuning for one mergeable item as a Unity asset: icon, name, damage, attack animation,
 * prefabs, hit floater colours, base price and the experience range for merging. Two runtime
 * values, level and the damage of the item one level below, are not serialized and are set through
 * SetupScriptable. DamageUpOnMerge and Level are only meaningful after that call.
 */
using System;
using UnityEngine;

namespace Merge
{
    [CreateAssetMenu(fileName = "New MergeItemScriptable", menuName = "MergeFight/Merge/MergeItemScriptable", order = 101)]
    public class MergeItemScriptable : ScriptableObject
    {
        [SerializeField]
        private Sprite _Icon;
        [SerializeField]
        private string _ItemName;
        [SerializeField]
        private double _Damage = 10;
        [SerializeField]
        private string _AnimationName = "Attack0";
        [SerializeField]
        private GameObject _WeaponPrefab;
        [SerializeField]
        private GameObject _ShootPrefab;
        [SerializeField]
        private GameObject _ProjectilePrefab;
        [SerializeField]
        private Color _NormalHitFloaterColor = Color.white;
        [SerializeField]
        private Color _CritHitFloaterColor = Color.red;
        [SerializeField]
        private GameObject _HitParticlePrefab;
        [SerializeField]
        private float _BasePrice;
        [SerializeField]
        private double _ExperienceForMergingMin = 10;
        [SerializeField]
        private double _ExperienceForMergingMax = 10;
        /// <summary>
        /// Private and without SerializeField, so Unity does not save it; it stays 0 until
        /// SetupScriptable, and until then DamageUpOnMerge equals Damage.
        /// </summary>
        private double _damageOfLowerScriptable;
        private int _level;

        public void SetupScriptable(int level, double damageOfLowerScriptable)
        {
            _damageOfLowerScriptable = damageOfLowerScriptable;
            _level = level;
        }

        public int Level { get => _level; }
        /// <summary>
        /// Damage gained over the two lower items consumed by a merge, e.g. Damage 25 with lower
        /// damage 10 gives 25 - 2 * 10 = 5.
        /// </summary>
        public double DamageUpOnMerge { get => Damage - (_damageOfLowerScriptable * 2); }

        public Sprite Icon { get => _Icon; }
        public float BasePrice { get => _BasePrice; }
        public string ItemName { get => _ItemName; }
        public double Damage { get => _Damage; }
        public string AnimationName { get => _AnimationName; }
        public GameObject HitParticlePrefab { get => _HitParticlePrefab; }
        public GameObject WeaponPrefab { get => _WeaponPrefab; }
        public GameObject ProjectilePrefab { get => _ProjectilePrefab; }
        public Color NormalHitFloaterColor { get => _NormalHitFloaterColor; }
        public Color CritHitFloaterColor { get => _CritHitFloaterColor; }

        public double RollForExperienceFromMerging()
        {
            // Both bounds are truncated to int and the integer Range excludes its max, so min 10
            // and max 15 yields 10 to 14, while min 10 and max 10 yields 10.
            return UnityEngine.Random.Range((int)_ExperienceForMergingMin, (int)_ExperienceForMergingMax);
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy, so the sprite and prefab references are shared
            // with this asset.
            return this.MemberwiseClone();
        }
    }
}

/*
 * An editor-created asset that defines an enemy type: its prefab, death particle, title, hit
 * points, boss flag and the ranges used for loot gold, visual coin count and experience. The Roll
 * methods draw from these ranges with Unity's integer Random.Range, whose maximum is exclusive, so
 * the configured maximum itself is never returned. No other state is kept; every roll is
 * independent. The values are read through read-only properties by the rest of the fight code.
 */
using UnityEngine;

namespace Fight {
    [CreateAssetMenu(fileName = "New EnemyScriptable", menuName = "MergeFight/Fight/EnemyScriptable", order = 106)]
    public class EnemyScriptable : ScriptableObject {

        [SerializeField]
        private bool _IsBoss;

        [SerializeField, Space(20)]
        private GameObject _EnemyPrefab;
        [SerializeField]
        private GameObject _EnemyDeathParticle;

        [SerializeField]
        private string _Title = "Enemy";
        [SerializeField]
        private float _EnemyHP = 100.0f;

        /// <summary>
        /// Kept as double, but rolls truncate it to int before drawing.
        /// </summary>
        [SerializeField, Space(10)]
        private double _LootGoldAmountMin = 1;
        [SerializeField]
        private double _LootGoldAmountMax = 10;

        [SerializeField, Space(10)]
        private int _LootGoldVisualCoinsAmountMin = 1;
        [SerializeField]
        private int _LootGoldVisualCoinsAmountMax = 3;

        [SerializeField, Space(10)]
        private int _ChanceToDropBox = 100;

        [SerializeField, Space(10)]
        private int _ExpAmountMin = 1;
        [SerializeField]
        private int _ExpAmountMax = 10;


        public string Title {
            get { return _Title; }
        }
        public float EnemyHP {
            get { return _EnemyHP; }
        }
        public GameObject EnemyPrefab {
            get { return _EnemyPrefab; }
        }
        public GameObject EnemyDeathParticle {
            get { return _EnemyDeathParticle; }
        }

        public double LootGoldAmountMin {
            get { return _LootGoldAmountMin; }
        }
        public double LootGoldAmountMax {
            get { return _LootGoldAmountMax; }
        }

        public int ExpAmountMin {
            get { return _ExpAmountMin; }
        }
        public int ExpAmountMax {
            get { return _ExpAmountMax; }
        }

        public int ChanceToDropBox {
            get { return _ChanceToDropBox; }
        }

        public bool IsBoss {
            get { return _IsBoss; }
        }


        /// <summary>
        /// With min 1.9 and max 10.7, the casts give Range(1, 10), so the result is 1 to 9.
        /// </summary>
        public double RollForLootGoldAmount() {
            return Random.Range((int)_LootGoldAmountMin, (int)_LootGoldAmountMax);
        }
        /// <summary>
        /// Defaults 1 and 3 give 1 or 2 coins.
        /// </summary>
        public int RollForLootGoldVisualCoinsAmount() {
            return Random.Range(_LootGoldVisualCoinsAmountMin, _LootGoldVisualCoinsAmountMax);
        }

        /// <summary>
        /// Defaults 1 and 10 give 1 to 9 experience.
        /// </summary>
        public int RollForExp() {
            return Random.Range(_ExpAmountMin, _ExpAmountMax);
        }

    }
}

/*
 * Asset listing the encounters of a wave, each choosing an enemy by weighted roll. Awake turns
 * each encounter's percentages into running totals. RollForEnemy then picks the first enemy whose
 * total exceeds a random roll, falling back to a default enemy.
 */
using Fight;
using UnityEngine;

[CreateAssetMenu(fileName = "New WaveScriptable", menuName = "MergeFight/Progress/WaveScriptable", order = 104)]
public class WaveScriptable : ScriptableObject
{
    [SerializeField] private WaveEncounter[] _Encounters;
    public WaveEncounter[] Encounters { get { return _Encounters; } }
    
    [System.Serializable]
    public class EnemyChance
    {
        [SerializeField] private EnemyScriptable _EnemyScriptable;
        [SerializeField] private float _Percentage = 1;

        private float _percentageCumulative;
        private int _ID = -1;

        public float Percentage { get { return _Percentage; } }
        public float PercentageCumulative { get { return _percentageCumulative; } }

        public EnemyScriptable EnemyScriptable { get { return _EnemyScriptable; } }

        public void SetPercentageCumulative(int ID, float perc)
        {
            _ID = ID;
            _percentageCumulative = perc;
        }
    }
    
    [System.Serializable]
    public class WaveEncounter
    {
        [SerializeField] private EnemyChance[] _ChancesForEnemies;
        [SerializeField] private EnemyScriptable _DefaultEnemy;
        
        private int _ID = -1;
        
        /// <summary>
        /// Running sum: percentages 20 and 30 give totals 20 and 50. Totals of 100 or more are
        /// logged as errors, since the default enemy would then have no share left.
        /// </summary>
        public void SetCumulativePercentages(int ID)
        {
            _ID = ID;
            float perc = 0;

            for (int i = 0; i < _ChancesForEnemies.Length; i++)
            {
                perc += _ChancesForEnemies[i].Percentage;
                _ChancesForEnemies[i].SetPercentageCumulative(i, perc);
            }

            if (perc >= 100)
            {
                Debug.LogError("Percentage wrong! (" + perc + ") (Level " + _ID + ")");
            }
        }
        
        /// <summary>
        /// Rolls in [0, 100). With totals 20 and 50, a roll of 35 picks the second enemy and 70
        /// falls through to the default enemy.
        /// </summary>
        public EnemyScriptable RollForEnemy()
        {
            float chance = Random.Range(0f, 100f);
            EnemyScriptable enemy = _DefaultEnemy;
            
            for (int i = 0; i < _ChancesForEnemies.Length; i++)
            {
                if (chance < _ChancesForEnemies[i].PercentageCumulative)
                {
                    enemy = _ChancesForEnemies[i].EnemyScriptable;
                    break;
                }
            }
            
            return enemy;
        }
    }
    
    public void SetupWave()
    {
        for (int i = 0; i < _Encounters.Length; i++)
        {
            _Encounters[i].SetCumulativePercentages(i);
        }
    }
    
    /// <summary>
    /// Runs when the asset loads, so the totals exist before any roll.
    /// </summary>
    private void Awake()
    {
        SetupWave();
    }
}

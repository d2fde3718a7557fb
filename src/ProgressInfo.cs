/*
 * Persistent singleton holding the player level, ascend level and upgrade assets, plus the
 * currently registered world. Awake keeps the first instance across scene loads. Start sets the
 * starting level from saved experience and then runs setup on each asset list. WorldInfo objects
 * register and unregister themselves, and the static accessors read through the one instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressInfo : MonoBehaviour
{
    #region SINGLETON STUFF

    /// <summary>
    /// Set in Awake; every static accessor below dereferences it.
    /// </summary>
    private static ProgressInfo _instance;
    public static ProgressInfo Instance { get { return _instance; } }

    #endregion

    #region COMPONENTS

    [SerializeField] private WorldScriptable[] _Worlds;
    public static WorldScriptable[] Worlds { get { return Instance._Worlds; } }

    [SerializeField] private PlayerLevelScriptable[] _PlayerLevels;
    /// <summary>
    /// Reads the registered world, so it fails while no WorldInfo is registered.
    /// </summary>
    public static FightLevelScriptable[] FightLevels { get { return Instance._currentWorldInfo.FightLevels; } }
    public static PlayerLevelScriptable[] PlayerLevels { get { return Instance._PlayerLevels; } }
    [SerializeField] private PlayerAscendLevelScriptable[] _PlayerAscendLevels;
    public static PlayerAscendLevelScriptable[] PlayerAscendLevels { get { return Instance._PlayerAscendLevels; } }
    /// <summary>
    /// Clamps to the last ascend level. For example, with 5 entries and CurrentAscend 7 it returns
    /// index 4.
    /// </summary>
    public static PlayerAscendLevelScriptable CurrentAscendLevel { get { return GameLogic.CurrentAscend < PlayerAscendLevels.Length ? PlayerAscendLevels[GameLogic.CurrentAscend] : PlayerAscendLevels[PlayerAscendLevels.Length - 1]; } }
    
    public static AscendUpgradeScriptable[] AscendUpgradeScriptables { get { return Instance._AscendUpgradeScriptables; } }
    [SerializeField] private AscendUpgradeScriptable[] _AscendUpgradeScriptables;
    /// <summary>
    /// Filled by SetupAscendUpgradeScriptables in Start and read by GetUpgrade.
    /// </summary>
    private Dictionary<string, AscendUpgradeScriptable> _ascendUpgradeScriptablesDictionary;
    
    private WorldInfo _currentWorldInfo;
    public static WorldInfo WorldInfo { get { return Instance._currentWorldInfo; } }

    private bool _firstWorldProgressInfoLoad = true;
    #endregion

    #region PUBLIC FUNCTIONS

    /// <summary>
    /// Returns the last index whose cumulative threshold is at or below xp, stopping at the first
    /// unmet one, so thresholds must rise. With thresholds 0, 1000 and 2500, xp 1200 gives 1. An
    /// empty list or xp below the first threshold gives 0.
    /// </summary>
    public static int GetPlayerLevelBasedOnXP(double xp)
    {
        int level = 0;

        for (int i = 0; i < PlayerLevels.Length; i++)
        {
            if (xp >= PlayerLevels[i].WholeExperienceRequired)
            {
                level = i;
            }
            else
            {
                break;
            }
        }

        return level;
    }
    
    public static Sprite TileGrassSprite { get { return Instance._currentWorldInfo.TileGrassSprite; } }
    
    public static Sprite TileMainSprite { get { return Instance._currentWorldInfo.TileMainSprite; } }

    #endregion
    
    private void Awake()
    {
        #region SINGLETON

        if (_instance == null)
        {
            _instance = this;
            _firstWorldProgressInfoLoad = true;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Any later copy, such as one in a reloaded scene, removes itself so only the first
            // instance survives.
            Destroy(gameObject);
        }

        #endregion
    }
    
    private void Start()
    {
        // Uses only serialized thresholds, so it does not depend on the setup calls that follow.
        GameLogic.SetStartLevel(GetPlayerLevelBasedOnXP(GameLogic.PlayerExperience));
        
        SetupPlayerLevelScriptables();
        SetupPlayerAscendLevelScriptables();
        
        SetupAscendUpgradeScriptables();
    }
    
    private void SetupPlayerLevelScriptables()
    {
        // Level 0 has no predecessor, so it gets 0 experience and a 0 modifier; the list must hold
        // at least one level.
        _PlayerLevels[0].SetupPlayerLevelScriptable(0, 0, 0);
        
        for (int i = 1; i < _PlayerLevels.Length; i++)
        {
            _PlayerLevels[i].SetupPlayerLevelScriptable(i, _PlayerLevels[i - 1].WholeExperienceRequired, _PlayerLevels[i - 1].GlobalDamageMod);
        }
    }
    
    private void SetupPlayerAscendLevelScriptables()
    {
        for (int i = 0; i < _PlayerAscendLevels.Length; i++)
        {
            _PlayerAscendLevels[i].SetupPlayerAscendLevelScriptable(i);
        }
    }

    private void SetupAscendUpgradeScriptables()
    {
        _ascendUpgradeScriptablesDictionary = new Dictionary<string, AscendUpgradeScriptable>();
        
        for (int i = 0; i < _AscendUpgradeScriptables.Length; i++)
        {
            // Each upgrade receives its index and adds itself to the shared dictionary.
            _AscendUpgradeScriptables[i].SetupAscendUpgradeScriptable(i, ref _ascendUpgradeScriptablesDictionary);
        }
    }

    public static void UnregisterWorldProgressInfo(WorldInfo worldInfo)
    {
        // Only the current world is cleared, so a replaced world's OnDestroy leaves the new one
        // untouched.
        if (Instance._currentWorldInfo == worldInfo)
        {
            // Schedules the WorldInfo component for destruction after one second.
            Destroy(Instance._currentWorldInfo, 1);
            Instance._currentWorldInfo = null;
        }
    }
    
    public static void RegisterWorldProgressInfo(WorldInfo worldInfo)
    {
        // A newer world replaces the old one, which is scheduled for destruction.
        if (Instance._currentWorldInfo != null)
        {
            Destroy(Instance._currentWorldInfo, 1);
            Instance._currentWorldInfo = null;
        }

        Instance._currentWorldInfo = worldInfo;

        // The first registration skips the tile refresh; later ones refresh tiles with the new
        // world's sprites.
        if (!Instance._firstWorldProgressInfoLoad)
        {
            GameLogic.CurrentMergeManager.UpdateTilesLook(false);
        }
        Instance._firstWorldProgressInfoLoad = false;
    }

    #region HELPERS

    #region UPGRADES

    /// <summary>
    /// The dictionary indexer throws for an unknown name, and the dictionary is null before Start.
    /// </summary>
    public static AscendUpgradeScriptable GetUpgrade(string name)
    {
        return Instance._ascendUpgradeScriptablesDictionary[name];
    }

    /// <summary>
    /// Names passed to GetUpgrade.
    /// </summary>
    public const string UPGRADE_DAMAGEMOD = "UPGRADE_DAMAGEMOD";
    public const string UPGRADE_CRITCHANCE = "UPGRADE_CRITCHANCE";
    public const string UPGRADE_CRITDAMAGEMOD = "UPGRADE_CRITDAMAGEMOD";
    public const string UPGRADE_MONEYALLMOD = "UPGRADE_MONEYALLMOD";
    public const string UPGRADE_MONEYINGAMEMOD = "UPGRADE_MONEYINGAMEMOD";
    public const string UPGRADE_MONEYIDLEMOD = "UPGRADE_MONEYIDLEMOD";
    public const string UPGRADE_AUTOATTACKTIME = "UPGRADE_AUTOATTACKTIME";
    public const string UPGRADE_BASEBOXITEM = "UPGRADE_BASEBOXITEM";

    #endregion

    #endregion
}

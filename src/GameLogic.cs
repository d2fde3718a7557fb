/*
 * Keeps the player's persisted progress in static fields: gold, ascend level and currency, world,
 * fight level, wave, encounter, experience and bought tiles. Awake loads these from ObscuredPrefs,
 * and each mutator writes its value back at once. The fight, merge and in-game UI managers
 * register here; the first of each is kept across scene loads, and HUD refreshes are pushed only
 * while a UI manager is registered. Pause and resume timestamps drive an idle-money reward
 * computed from the current enemy and the weapon damage. Ascending wipes run progress but keeps
 * ascend state, then destroys the managers and reloads the first scene.
 */
using UnityEngine;
using Galnovia.Interfaces;
using Galnovia.Helpers;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Fight;
using Merge;

public class GameLogic : MonoSingleton<GameLogic>, ICoroutable
{
    private static GameLogic _instance = null;

    /// <summary>
    /// ObscuredPrefs keys for each persisted value; renaming one leaves the value saved under the
    /// old key unread.
    /// </summary>
    public const string PREFSNAME_GOLD_AMOUNT = "_goldAmount";
    public const string PREFSNAME_CURRENT_ASCEND_LEVEL = "_currentAscend";
    public const string PREFSNAME_ASCEND_CURRENCY_AMOUNT = "_ascendCurrencyAmount";
    public const string PREFSNAME_CURRENT_WORLD = "_currentWorld";
    public const string PREFSNAME_CURRENT_FIGHT_LEVEL = "_currentFightLevel";
    public const string PREFSNAME_CURRENT_FIGHT_LEVEL_IN_WORLD = "_currentFightLevelInWorld";
    public const string PREFSNAME_CURRENT_WAVE = "_currentWave";
    public const string PREFSNAME_CURRENT_WAVE_IN_LEVEL = "_currentWaveInLevel";
    public const string PREFSNAME_CURRENT_ENCOUNTER = "_currentEncounter";
    public const string PREFSNAME_CURRENT_ENCOUNTER_IN_WAVE = "_currentEncounterInWave";
    public const string PREFSNAME_PLAYER_EXPERIENCE = "_playerExperience";
    public const string PREFSNAME_PLAYER_LEVEL = "_playerLevel";
    public const string PREFSNAME_TILES_BOUGHT = "_tilesBought";
    public const string PERFSNAME_ITEMS_HIGHEST_LEVEL = "_itemsHighestLevel";
    public const string PREFSNAME_DATETIME_LAST_PAUSED = "_dateTimeOnExit";

    /// <summary>
    /// Progress lives in static fields, so it survives scene reloads independently of any instance.
    /// Each _previous field holds the value from before the latest change, so the HUD can animate
    /// from it.
    /// </summary>
    private static double _goldAmount;
    private static double _previousGoldAmount;
    private static int _currentAscend;
    private static double _previousAscendCurrencyAmount;
    private static double _ascendCurrencyAmount;
    private static int _currentWorld;
    private static int _currentFightLevel;
    private static int _currentFightLevelInWorld;
    private static int _currentWave;
    private static int _currentWaveInLevel;
    private static int _currentEncounter;
    private static int _currentEncounterInWave;
    private static double _previousPlayerExperience;
    private static double _playerExperience;
    private static int _previousPlayerLevel;
    private static int _playerLevel;
    private static int _tilesBought;


    /// <summary>
    /// Local time of the last pause or save; Awake reads it back from prefs, and idle money
    /// compares it with DateTime.Now.
    /// </summary>
    private static DateTime _dateTimeOnExit;
    /// <summary>
    /// OnApplicationPause ignores pauses until this is set, either by Awake when no timestamp is
    /// stored or by the first CheckIdleMoney.
    /// </summary>
    private static bool _firstIdleMoneyCheck = false;
    #region Properties
    public static double GoldAmount { get { return _goldAmount; } }
    public static int CurrentAscend { get { return _currentAscend; } }
    public static double AscendCurrencyAmount { get { return _ascendCurrencyAmount; } }
    public static int CurrentWorld { get { return _currentWorld; } }
    public static int CurrentFightLevel { get { return _currentFightLevel; } }
    public static int CurrentFightLevelInWorld { get { return _currentFightLevelInWorld; } }
    public static int CurrentWave { get { return _currentWave; } }
    public static int CurrentWaveInLevel { get { return _currentWaveInLevel; } }
    public static int CurrentEncounter { get { return _currentEncounter; } }
    public static int CurrentEncounterInWave { get { return _currentEncounterInWave; } }
    public static double PlayerExperience { get { return _playerExperience; } }
    public static int PlayerLevel { get { return _playerLevel; } }
    /// <summary>
    /// Level data for PlayerLevel, clamped to the last PlayerLevels entry when the level index runs
    /// past the array.
    /// </summary>
    public static PlayerLevelScriptable CurrentPlayerLevel
    {
        get
        {
            if (PlayerLevel >= ProgressInfo.PlayerLevels.Length)
            {
                return ProgressInfo.PlayerLevels[ProgressInfo.PlayerLevels.Length - 1];
            }
            else
            {
                return ProgressInfo.PlayerLevels[PlayerLevel];
            }
        }
    }
    /// <summary>
    /// Progress toward the next level is the experience above the current level's
    /// WholeExperienceRequired, divided by the next level's ExperienceRequired. With a current
    /// threshold of 100, 50 required for the next level and 125 experience, this gives (125 - 100)
    /// / 50 = 0.5. At or past the last level it is 0.
    /// </summary>
    public static float ExperienceFillAmount
    {
        get
        {
            if (_playerLevel < ProgressInfo.PlayerLevels.Length - 1)
            {
                var levelAbsoluteExperience = _playerExperience - CurrentPlayerLevel.WholeExperienceRequired;
                var nextLevelsExperience = ProgressInfo.PlayerLevels[_playerLevel + 1].ExperienceRequired;
                return 1f * ((float)levelAbsoluteExperience / (float)nextLevelsExperience);
            }
            else
                return 0;    
        }
    }
    public static int TilesBought { get { return _tilesBought; } }

    public static bool IsTablet
    {
        get
        {
            return DeviceDiagonalSizeInInches > 6;
        }
    }

    public static float DeviceDiagonalSizeInInches
    {
        get
        {
            // Pixels divided by dots per inch gives inches per side. A 1080 x 1920 screen at 400
            // dpi is 2.7 x 4.8 inches, a diagonal of about 5.5, so it is not a tablet.
            float screenWidth = Screen.width / Screen.dpi;
            float screenHeight = Screen.height / Screen.dpi;
            return Mathf.Sqrt(Mathf.Pow(screenWidth, 2) +
            Mathf.Pow(screenHeight, 2));
        }
    }

    /// <summary>
    /// These stay null until the matching manager registers below, and again after it unregisters.
    /// </summary>
    public static FightManager CurrentFightManager { get { return _currentFightManager; } }
    public static MergeManager CurrentMergeManager { get { return _currentMergeManager; } }
    public static InGameUIManager CurrentInGameUI { get { return _currentInGameUI; } }
    public static AdsDisplayer AdsDisplayer { get { return _adsDisplayer; } }
    public static DateTime DateTimeOnExit { get { return _dateTimeOnExit; } }

    #endregion

    private static FightManager _currentFightManager;
    private static MergeManager _currentMergeManager;
    private static InGameUIManager _currentInGameUI;
    private static AdsDisplayer _adsDisplayer;

    private void Awake()
    {
        base.Awake();
        // Keeps this object alive across scene loads; the static state below would persist
        // regardless.
        DontDestroyOnLoad(this.gameObject);

        // Allows only the two portrait orientations under auto-rotation and caps rendering at 60
        // frames per second.
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.orientation = ScreenOrientation.AutoRotation;
        Application.targetFrameRate = 60;


        // Every persisted value defaults to 0 when nothing is saved, and world, fight level and
        // wave are also reported to analytics as user properties.
        _goldAmount = ObscuredPrefs.GetDouble(PREFSNAME_GOLD_AMOUNT, 0);
        _previousGoldAmount = _goldAmount;
        _currentAscend = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_ASCEND_LEVEL, 0);
        _ascendCurrencyAmount = ObscuredPrefs.GetDouble(PREFSNAME_ASCEND_CURRENCY_AMOUNT, 0);
        _previousAscendCurrencyAmount = _ascendCurrencyAmount;
        _currentWorld = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_WORLD, 0);
        GameAnalyticsWrapper.SetUserProperty_WorldNumber(_currentWorld);
        _currentFightLevel = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_FIGHT_LEVEL, 0);
        GameAnalyticsWrapper.SetUserProperty_FightLevel(_currentFightLevel);
        _currentFightLevelInWorld = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_FIGHT_LEVEL_IN_WORLD, 0);
        _currentWave = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_WAVE, 0);
        GameAnalyticsWrapper.SetUserProperty_WaveNumber(_currentWave);
        _currentWaveInLevel = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_WAVE_IN_LEVEL, 0);
        _currentEncounter = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_ENCOUNTER, 0);
        _currentEncounterInWave = ObscuredPrefs.GetInt(PREFSNAME_CURRENT_ENCOUNTER_IN_WAVE, 0);
        _playerExperience = ObscuredPrefs.GetDouble(PREFSNAME_PLAYER_EXPERIENCE, 0);
        _previousPlayerExperience = _playerExperience;
        _tilesBought = ObscuredPrefs.GetInt(PREFSNAME_TILES_BOUGHT, 0);

        // When the stored timestamp reads as 0, as happens when none was saved yet, the current
        // time is saved first. The read below then returns a real time, idle money counts from
        // this launch, and the flag enables pause handling at once.
        if (ObscuredPrefs.GetLong(PREFSNAME_DATETIME_LAST_PAUSED) == 0)
        {
            _firstIdleMoneyCheck = true;
            SaveDateTimeOnExit();
        }

        // The timestamp is stored as DateTime.ToBinary output, so FromBinary restores the same
        // value.
        _dateTimeOnExit = DateTime.FromBinary(ObscuredPrefs.GetLong(PREFSNAME_DATETIME_LAST_PAUSED));

        _adsDisplayer = new AdsDisplayer(this);
    }

    /// <summary>
    /// Pauses are handled only once the flag is set and a UI manager is registered. Going to the
    /// background stamps the time; coming back pays idle money for the gap, but only after the
    /// merge tutorial is done.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (_firstIdleMoneyCheck)
        {
            if (_currentInGameUI != null)
            {
                if (pause)
                    SaveDateTimeOnExit();
                else
                {
                    if (_currentMergeManager.TutorialDone)
                    {
                        CheckIdleMoney();
                    }
                }
            }
        }
    }

    public static void SaveDateTimeOnExit()
    {
        // Uses local time, the same clock that CheckIdleMoney subtracts from.
        _dateTimeOnExit = DateTime.Now;
        ObscuredPrefs.SetLong(PREFSNAME_DATETIME_LAST_PAUSED, _dateTimeOnExit.ToBinary());
    }

    /// <summary>
    /// Converts the time since the last stamp into gold. Seconds away, capped at the UI's maximum
    /// hours and divided by the auto-attack time upgrade value, give an attack count. Multiplying
    /// by weapon damage and the UI's idle modifier gives damage; dividing by enemy HP gives kills;
    /// multiplying by average loot gives gold. For 2 hours away with an 8 hour cap, attack time 2,
    /// damage 10, modifier 0.5, enemy HP 100 and loot from 10 to 20: 7200 / 2 * 10 * 0.5 / 100 * 15
    /// = 2700 gold.
    /// </summary>
    public static void CheckIdleMoney()
    {
        TimeSpan passedTime = DateTime.Now - _dateTimeOnExit;
        // Gaps shorter than the UI's minimum minutes pay nothing, but the timestamp is still reset
        // below.
        if (passedTime.TotalMinutes >= _currentInGameUI.IdleMoneyMinMinuteLimit)
        {
            var idleMoney = 0d;
            if (passedTime.TotalHours <= _currentInGameUI.IdleMoneyMaxTimeInHours)
            {
                idleMoney = passedTime.TotalSeconds;
            }
            else
            {
                // A gap longer than the cap pays exactly the cap's worth of seconds.
                idleMoney = new TimeSpan(_currentInGameUI.IdleMoneyMaxTimeInHours, 0, 0).TotalSeconds;
            }

            idleMoney *= 1f / (float)ProgressInfo.GetUpgrade("UPGRADE_AUTOATTACKTIME").CurrentUpgradeValue;

            idleMoney *= _currentMergeManager.CurrentWeaponDamage;

            idleMoney *= _currentInGameUI.IdleMoneyModifier;

            // While a boss is up, the previous enemy's HP and loot are used instead of the current
            // enemy's.
            if (_currentFightManager.CurrentEnemy.IsBoss)
            {
                var previousEnemy = _currentFightManager.PreviousEnemy;
                idleMoney /= previousEnemy.EnemyHP;
                idleMoney *= (previousEnemy.LootGoldAmountMin + previousEnemy.LootGoldAmountMax) / 2d;
            }
            else
            {
                idleMoney /= _currentFightManager.CurrentEnemy.EnemyHP;
                idleMoney *= (_currentFightManager.CurrentEnemy.LootGoldAmountMin + _currentFightManager.CurrentEnemy.LootGoldAmountMax) / 2d;
            }

            // Only a non-negative amount is rounded to whole gold and offered through the popup;
            // this method itself adds no gold.
            if (idleMoney >= 0)
            {
                idleMoney = Math.Round(idleMoney, 0);
                MergePopupManager.Instance.ShowIdleMoney(idleMoney);
            }
        }

        // The restamp happens on every call, so the next check measures only time after this one,
        // and the flag is set so later pauses are handled.
        SaveDateTimeOnExit();
        _firstIdleMoneyCheck = true;
    }

    public static void BuyTile()
    {
        // The count is saved at once and is zeroed on ascend.
        _tilesBought++;
        ObscuredPrefs.SetInt(PREFSNAME_TILES_BOUGHT, _tilesBought);
    }

    #region Registering/Unregistering managers

    /// <summary>
    /// Registers working Fight Manager as current, and makes this object immortal;
    /// <para />If Manager was already registered, destroys this object.
    /// </summary>
    /// <param name="newManager"></param>
    public static void RegisterCurrentFightManager(FightManager newManager)
    {
        // The first registered manager wins and is kept across scene loads; any later one destroys
        // its own game object.
        if (_currentFightManager == null)
        {
            _currentFightManager = newManager;
            DontDestroyOnLoad(newManager.gameObject);
        }
        else
        {
            Destroy(newManager.gameObject);
        }
    }

    public static void UnregisterFightManager(FightManager removedManager)
    {
        // The slot is cleared only when the leaving manager is the registered one, so a destroyed
        // duplicate cannot unregister the kept instance.
        if (_currentFightManager == removedManager)
            _currentFightManager = null;
    }

    public static void RegisterCurrentMergeManager(MergeManager newManager)
    {
        if (_currentMergeManager == null)
        {
            _currentMergeManager = newManager;
            DontDestroyOnLoad(newManager.gameObject);
        }
        else
        {
            Destroy(newManager.gameObject);
        }
    }

    public static void UnregisterMergeManager(MergeManager removedManager)
    {
        if (_currentMergeManager == removedManager)
            _currentMergeManager = null;
    }

    public static void RegisterCurrentInGameUIManager(InGameUIManager newManager)
    {
        if (_currentInGameUI == null)
        {
            _currentInGameUI = newManager;
            DontDestroyOnLoad(newManager.gameObject);
        }
        else
        {
            Destroy(newManager.gameObject);
        }
    }

    public static void UnregisterInGameUIManager(InGameUIManager removedManager)
    {
        if (_currentInGameUI == removedManager)
            _currentInGameUI = null;
    }
    #endregion

    /// <summary>
    /// Adds gold amount to players gold, you specify.
    /// <para />Also updates InGameUI if it exist.
    /// </summary>
    /// <param name="amount"></param>
    public static void AddGold(double amount, bool updateInHUD = true, bool instant = false)
    {
        // Stores the old total so the HUD can animate from it to the new one and saves at once.
        // When requested and a UI exists, it also refreshes the tile cost.
        _previousGoldAmount = _goldAmount;
        _goldAmount += amount;
        ObscuredPrefs.SetDouble(PREFSNAME_GOLD_AMOUNT, _goldAmount);
        if (updateInHUD && _currentInGameUI != null)
        {
            _currentInGameUI.UpdateGold(_previousGoldAmount, _goldAmount, instant);
            _currentInGameUI.UpdateTileCost();
        }
    }
    /// <summary>
    /// Pays amount of gold that you specify.
    /// <para />Also updates InGameUI
    /// </summary>
    /// <param name="amount"></param>
    public static void PayGold(double amount)
    {
        // Mirrors AddGold, but the HUD is always updated and always instantly.
        _previousGoldAmount = _goldAmount;
        _goldAmount -= amount;
        ObscuredPrefs.SetDouble(PREFSNAME_GOLD_AMOUNT, _goldAmount);
        if (_currentInGameUI != null)
        {
            _currentInGameUI.UpdateGold(_previousGoldAmount, _goldAmount, true);
            _currentInGameUI.UpdateTileCost();
        }
    }

    /// <summary>
    /// Adds experience and saves it, then levels up as many times as the new total allows. Each new
    /// level pays its gold reward and updates analytics and the HUD.
    /// </summary>
    public static void AddExperience(double amount, bool fromMergingNewItem, Vector3 position)
    {
        _previousPlayerExperience = _playerExperience;
        _playerExperience += amount;
        ObscuredPrefs.SetDouble(PREFSNAME_PLAYER_EXPERIENCE, _playerExperience);
        // The loop stops at the last PlayerLevels entry. From level 0 with next thresholds of 100
        // and 250, gaining 300 loops twice and ends at level 2.
        while (_playerLevel < ProgressInfo.PlayerLevels.Length - 1 && _playerExperience >= ProgressInfo.PlayerLevels[_playerLevel + 1].WholeExperienceRequired)
        {
            _previousPlayerLevel = _playerLevel;
            _playerLevel++;
            // The reward comes from the level just reached and is shown instantly.
            AddGold(CurrentPlayerLevel.GoldCurrency, true, true);
            GameAnalyticsWrapper.SetUserProperty_PlayerLevel(_playerLevel);
            if (_currentFightManager != null && _currentInGameUI != null)
            {
                _currentInGameUI.UpdateDamage();
                _currentInGameUI.UpdatePlayerLevel(_previousPlayerLevel, _playerLevel, false, fromMergingNewItem);
            }
        }

        // One experience effect is spawned per call, after all level-ups, at the given position.
        if (_currentFightManager != null && _currentInGameUI != null)
        {
            _currentFightManager.SpawnExperienceComm(fromMergingNewItem, position);
        }
    }

    /// <summary>
    /// Each counter pair holds a running total and a count within its parent. The up methods raise
    /// both, while the reset methods clear only the inner count.
    /// </summary>
    public static void EncounterUp()
    {
        _currentEncounter++;
        _currentEncounterInWave++;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_ENCOUNTER, _currentEncounter);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_ENCOUNTER_IN_WAVE, _currentEncounterInWave);
    }

    public static void EncounterInWaveReset()
    {
        _currentEncounterInWave = 0;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_ENCOUNTER_IN_WAVE, _currentEncounterInWave);
    }

    public static void WaveUp()
    {
        _currentWave++;
        _currentWaveInLevel++;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_WAVE, _currentWave);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_WAVE_IN_LEVEL, _currentWaveInLevel);
        GameAnalyticsWrapper.SetUserProperty_WaveNumber(_currentWave);
    }
    
    public static void WaveInLevelReset()
    {
        _currentWaveInLevel = 0;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_WAVE_IN_LEVEL, _currentWaveInLevel);
    }

    public static void FightLevelUp()
    {
        _currentFightLevel++;
        _currentFightLevelInWorld++;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_FIGHT_LEVEL, _currentFightLevel);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_FIGHT_LEVEL_IN_WORLD, _currentFightLevelInWorld);
        GameAnalyticsWrapper.SetUserProperty_FightLevel(_currentFightLevel);
        // Besides the user property, a new fight level is also sent as an analytics event.
        GameAnalyticsWrapper.Event_NewFightLevel(_currentFightLevel);
    }

    public static void FightLevelInWorldReset()
    {
        _currentFightLevelInWorld = 0;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_FIGHT_LEVEL_IN_WORLD, _currentFightLevelInWorld);
    }

    public static void WorldUp()
    {
        // Worlds have only a running total, with no inner count to reset.
        _currentWorld++;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_WORLD, _currentWorld);
        GameAnalyticsWrapper.SetUserProperty_WorldNumber(_currentWorld);
    }

    public static void UpdateProgressHUDIfPossible()
    {
        if (_currentInGameUI != null)
        {
            _currentInGameUI.UpdateProgress();
        }
    }

    // enable ascending button if level complete
    public static void CheckAscendAvailability()
    {
        if (_currentInGameUI != null)
        {
            // Compares the running wave total, not the wave within the level, against the current
            // ascend level's requirement.
            if (_currentWave >= ProgressInfo.CurrentAscendLevel.WaveRequired)
            {
                _currentInGameUI.UpdateAscendButton(true);
            }
            else
            {
                _currentInGameUI.UpdateAscendButton(false);
            }
        }
    }

    // ascend!
    public static void AscendUp()
    {
        // Same requirement as the ascend button, checked again in case this is called while it is
        // unmet.
        if (_currentWave < ProgressInfo.CurrentAscendLevel.WaveRequired)
        {
            Debug.LogError("Can't ascend, level not enough");
            return;
        }

        // The reward is read before _currentAscend rises. Ascend level and ascend currency are the
        // only progress this reset keeps.
        AddAscendCurrency(ProgressInfo.CurrentAscendLevel.AscendCurrency);
        _currentAscend++;
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_ASCEND_LEVEL, _currentAscend);

        // Zeroes every run counter in memory and in prefs; SetStartLevel sets the player level
        // back to 0 in memory.
        _goldAmount = 0;
        _currentWorld = 0;
        _currentFightLevel = 0;
        _currentFightLevelInWorld = 0;
        _currentWave = 0;
        _currentWaveInLevel = 0;
        _currentEncounter = 0;
        _currentEncounterInWave = 0;
        _playerExperience = 0;
        _tilesBought = 0;
        ObscuredPrefs.SetDouble(PREFSNAME_GOLD_AMOUNT, _goldAmount);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_WORLD, _currentWorld);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_FIGHT_LEVEL, _currentFightLevel);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_FIGHT_LEVEL_IN_WORLD, _currentFightLevelInWorld);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_WAVE, _currentWave);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_WAVE_IN_LEVEL, _currentWaveInLevel);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_ENCOUNTER, _currentEncounter);
        ObscuredPrefs.SetInt(PREFSNAME_CURRENT_ENCOUNTER_IN_WAVE, _currentEncounterInWave);
        ObscuredPrefs.SetDouble(PREFSNAME_PLAYER_EXPERIENCE, _playerExperience);
        ObscuredPrefs.SetInt(PREFSNAME_TILES_BOUGHT, _tilesBought);
        SetStartLevel(0);

        // The merge manager runs its own ascend handling before it is destroyed below.
        _currentMergeManager.AscendUp();

        // Starts over from the save, as a fresh launch would.
        Destroy(_currentFightManager.gameObject);
        // A destroyed Unity object compares equal to null, so the managers in the reloaded scene
        // can register into these slots again.
        Destroy(_currentMergeManager.gameObject);
        Destroy(_currentInGameUI.gameObject);
        Destroy(ProgressInfo.Instance.gameObject);
        Destroy(Instance.gameObject);
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    public static void SetStartLevel(int level)
    {
        // Level and previous level are set together, so no level-up transition is implied; the
        // level is not written to prefs here.
        _playerLevel = level;
        _previousPlayerLevel = _playerLevel;
        GameAnalyticsWrapper.SetUserProperty_PlayerLevel(_playerLevel);
    }


    public static void AddAscendCurrency(double amount)
    {
        // Ascend currency follows the AddGold pattern: the old amount is kept for the HUD, the new
        // amount is saved at once, and the display updates instantly if a UI exists.
        _previousAscendCurrencyAmount = _ascendCurrencyAmount;
        _ascendCurrencyAmount += amount;
        ObscuredPrefs.SetDouble(PREFSNAME_ASCEND_CURRENCY_AMOUNT, _ascendCurrencyAmount);
        if (_currentInGameUI != null)
        {
            _currentInGameUI.UpdateAscendCurrency(_previousAscendCurrencyAmount, _ascendCurrencyAmount, true);
        }
    }

    public static void PayAscendCurrency(double payAmount)
    {
        _previousAscendCurrencyAmount = _ascendCurrencyAmount;
        _ascendCurrencyAmount -= payAmount;
        ObscuredPrefs.SetDouble(PREFSNAME_ASCEND_CURRENCY_AMOUNT, _ascendCurrencyAmount);
        if (_currentInGameUI != null)
        {
            _currentInGameUI.UpdateAscendCurrency(_previousAscendCurrencyAmount, _ascendCurrencyAmount, true);
        }
    }
}

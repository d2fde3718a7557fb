/*
 * An asset for an upgrade with several levels that is bought with ascend currency.
 * SetupAscendUpgradeScriptable registers the asset in a shared dictionary under _UpgradePrefsName
 * and loads the saved level index from ObscuredPrefs under the same key. It has to run before the
 * level-based properties are used. AttemptLevelUp checks the max level and the player's funds,
 * pays through GameLogic, then raises the level and saves it.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;
using Galnovia.Helpers;

[CreateAssetMenu(fileName = "New AscendUpgradeScriptable", menuName = "MergeFight/Progress/AscendUpgradeScriptable", order = 106)]
public class AscendUpgradeScriptable : ScriptableObject
{
    [SerializeField]
    private AscendUpgradeLevelScriptable[] _Levels;
    [SerializeField]
    private string _UpgradePrefsName = "Name for prefs, should never be changed to avoid losing progress";
    [SerializeField]
    private string _UpgradeShowName = "Name that is shown to players";

    private int _currentUpgradeLevel;
    private int _ID = -1;

    public string UpgradeShowName
    {
        get
        {
            return _UpgradeShowName;
        }
    }

    public AscendUpgradeLevelScriptable CurrentLevel
    {
        get
        {
            return _Levels[_currentUpgradeLevel];
        }
    }

    public double BaseUpgradeValue
    {
        get
        {
            return _Levels[0].CurrentValue;
        }
    }

    public double CurrentUpgradeValue
    {
        get
        {
            return CurrentLevel.CurrentValue;
        }
    }

    public string UpgradeLevelShowName
    {
        get
        {
            return CurrentLevel.UpgradeLevelShowName;
        }
    }

    public bool IsMaxed
    {
        get
        {
            // Level indices run from 0 to Length-1. With 3 levels, index 2 counts as maxed.
            return _currentUpgradeLevel >= _Levels.Length - 1;
        }
    }

    public double CurrentPrice
    {
        get
        {
            // The price is the cost stored on the next level. With costs 10, 20 and 30 at level 0,
            // the price is 20, and level 0's own cost is never charged here.
            return _Levels[_currentUpgradeLevel + 1].AscendCurrencyCost;
        }
    }

    public void SetupAscendUpgradeScriptable(int ID, ref Dictionary<string, AscendUpgradeScriptable> dictionary)
    {
        _ID = ID;
        // Dictionary.Add throws on a duplicate key, so two assets with the same prefs name cannot
        // both be set up.
        dictionary.Add(_UpgradePrefsName, this);

        // New players start at level 0. The saved value is used directly as an index into _Levels.
        _currentUpgradeLevel = ObscuredPrefs.GetInt(_UpgradePrefsName, 0);
    }

    public bool AttemptLevelUp()
    {
        if (!IsMaxed)
        {
            // Returns false without paying when the player cannot afford it. A maxed upgrade also
            // returns false, from the final line.
            if (GameLogic.AscendCurrencyAmount < CurrentPrice)
            {
                return false;
            }
            else
            {
                GameLogic.PayAscendCurrency(CurrentPrice);
                LevelUp();
                return true;
            }
        }
        return false;
    }

    private void LevelUp()
    {
        if (!IsMaxed)
        {
            _currentUpgradeLevel++;
            ObscuredPrefs.SetInt(_UpgradePrefsName, _currentUpgradeLevel);
        }
        else
        {
            // Reached only if LevelUp is called at max; the level and saved value stay unchanged.
            Debug.LogError("Trying to level up above max!");
        }
    }
}

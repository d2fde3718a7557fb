/*
 * Serializable data for one level of an ascend upgrade: its display name, its cost in ascend
 * currency and its value. Instances are edited inside the _Levels array of the owning
 * AscendUpgradeScriptable.
 */
using UnityEngine;

[System.Serializable]
public class AscendUpgradeLevelScriptable
{
    [SerializeField]
    private string _UpgradeLevelShowName = "Name that is shown to players for this certain level (if applicable)";
    [SerializeField]
    private int _AscendCurrencyCost = 10;
    [SerializeField]
    private double _CurrentValue = 1;

    private AscendUpgradeScriptable _upgradeScriptable;
    private int _ID = -1;

    public string UpgradeLevelShowName
    {
        get
        {
            return _UpgradeLevelShowName;
        }
    }

    public int AscendCurrencyCost
    {
        get
        {
            return _AscendCurrencyCost;
        }
    }

    public double CurrentValue
    {
        get
        {
            return _CurrentValue;
        }
    }

    /// <summary>
    /// Records this level's ID and the upgrade asset that owns it.
    /// </summary>
    public void SetupUpgrade(int ID, AscendUpgradeScriptable upgradeScriptable)
    {
        _ID = ID;
        _upgradeScriptable = upgradeScriptable;
    }
}

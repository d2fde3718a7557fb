/*
 * One shop row for an ascend upgrade. It shows the upgrade name, the current level's name and the
 * price of the next level, and tries to buy that level when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Galnovia.Helpers;

public class AscendCurrencyShopEntry : MonoBehaviour
{
    [SerializeField]
    private Text _EntryName;
    [SerializeField]
    private Text _LevelName;
    [SerializeField]
    private Text _Price;

    private AscendUpgradeScriptable _myScriptable;

    public void SetupAscendCurrencyShopEntry(AscendUpgradeScriptable scriptable)
    {
        _myScriptable = scriptable;
        _EntryName.text = _myScriptable.UpgradeShowName;
        _LevelName.text = _myScriptable.UpgradeLevelShowName;
        // CurrentPrice reads the next level's cost, which does not exist at the last level, so a
        // maxed upgrade shows "MAX" instead.
        if (!_myScriptable.IsMaxed)
        {
            _Price.text = _myScriptable.CurrentPrice.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3);
        }
        else
        {
            _Price.text = "MAX";
        }
    }

    public void Evt_Clicked()
    {
        if (_myScriptable.AttemptLevelUp())
        {
            // Setup is run again after a successful purchase so the texts show the new level and
            // price, then the in-game damage display is updated.
            SetupAscendCurrencyShopEntry(_myScriptable);
            GameLogic.CurrentInGameUI.UpdateDamage();
        }
    }
}

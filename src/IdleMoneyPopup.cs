/*
 * A popup that shows money earned while idle. Closing it drops that money as coins in the current
 * fight, makes the merge board usable again and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia.Helpers;

public class IdleMoneyPopup : MonoBehaviour {
    [SerializeField]
    private Animator _MainAnimator;
    [SerializeField]
    private Text _AmountOfMoney;

    private double _money;

    private bool _active;

    public bool IsActive
    {
        get
        {
            return _active;
        }
    }

    public void ShowIdleMoney(double money)
    {
        _active = true;
        _money = money;
        _AmountOfMoney.text = _money.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3);
        gameObject.SetActive(true);
        // Steps the animator by a tiny amount so it evaluates its state right after activation
        // instead of on the next frame.
        _MainAnimator.Update(0.0001f);
    }

    public void Evt_ClosePopup()
    {
        AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
        // The guard pays the coins only once even if close is triggered twice; the click sound
        // plays on every call.
        if (_active)
        {
            _active = false;
            GameLogic.CurrentFightManager.IdleMoneyDropCoins(_money);
            GameLogic.CurrentMergeManager.BoardUsable();
            gameObject.SetActive(false);
        }
    }

    public void BackButtonLogic()
    {
        Evt_ClosePopup();
    }
}

/*
 * Opens popups and routes the back button to them. Each generic-popup call creates a new popup
 * from a prefab and tracks it in a list. Destroyed popups are dropped from that list whenever it
 * is read, so its last entry is the newest one still open. The fixed popups are scene objects
 * reused between calls. Each Show method locks the board through the current merge manager only
 * when its popup was closed, so showing an open popup again just refreshes it without locking
 * twice.
 */
using System.Collections.Generic;
using AudioLogic;
using Merge;
using UnityEngine;

/// <summary>
/// Opens the game's popups: generic ones made from a prefab, and the fixed ones, which lock the
/// board while they are open (each unlocks it when it closes). It also hands the back button to
/// the open popup.
/// </summary>
public class MergePopupManager : MonoBehaviour {

    public enum MergePopupManagerGenericPopupSound {
        POSITIVE,
        NEGATIVE
    }

    #region Variables
    [Header("Generic popup")]
    [SerializeField] private MergeGenericPopup _GenericPopupPrefab;
    [SerializeField] private Transform _GenericPopupParent;

    [Header("Popups")]
    [SerializeField] private IdleMoneyPopup _IdleMoneyPopup;
    [SerializeField] private MergeAdvancedPopup _MergeAdvancedPopup;
    [SerializeField] private MergeWinPopup _MergeWinPopup;
    [SerializeField] private PlayerLevelUpPopup _PlayerLevelUpPopup;
    [SerializeField] private MergeChestUpgradePopup _MergeChestUpgradePopup;

    private static MergePopupManager _instance;

    private List<MergeGenericPopup> _genericPopups = new List<MergeGenericPopup>();
    #endregion

    #region Public properties
    public static MergePopupManager Instance { get { return _instance; } }

    public bool IsAdvancedPopupActive { get { return _MergeAdvancedPopup.Active; } }

    /// <summary>
    /// This is true whenever BackButtonLogic would find a popup to serve. It checks the same popups
    /// in another order, which does not change the result.
    /// </summary>
    public bool BackButtonLogicRequired {
        get {
            return TopGenericPopup() != null
                || _MergeChestUpgradePopup.IsActive
                || _PlayerLevelUpPopup.IsActive
                || _MergeAdvancedPopup.Active
                || _IdleMoneyPopup.IsActive
                || _MergeWinPopup.gameObject.activeSelf;
        }
    }
    #endregion

    #region Unity
    /// <summary>
    /// A later manager is not destroyed here. It simply does not become Instance while the first
    /// one lives.
    /// </summary>
    private void Awake() {
        if (_instance == null) {
            _instance = this;
        }
    }

    private void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }
    #endregion

    #region Generic popup
    /// <summary>
    /// Both sounds come from the current world's info: POSITIVE plays its normal popup sound and
    /// NEGATIVE plays its error sound.
    /// </summary>
    public MergeGenericPopup ShowGenericPopup(MergePopupManagerGenericPopupSound sound, string title, string message, params MergeGenericPopup.ButtonAction[] buttons) {
        if (sound == MergePopupManagerGenericPopupSound.POSITIVE) {
            AudioManager.PlaySound(ProgressInfo.WorldInfo.NormalPopupSound);
        }
        else {
            AudioManager.PlaySound(ProgressInfo.WorldInfo.ErrorPopupSound);
        }

        // Passing false keeps the prefab's local position and scale under the parent instead of
        // its world placement.
        MergeGenericPopup popup = Instantiate(_GenericPopupPrefab, _GenericPopupParent, false);
        popup.ShowGenericPopup(title, message, buttons);
        // The popup is added after it is shown, which makes it the newest entry that
        // TopGenericPopup returns. It stays listed until its object is destroyed, because
        // destroyed Unity objects then compare equal to null.
        _genericPopups.Add(popup);
        return popup;
    }

    /// <summary>
    /// The last opened generic popup that still exists, or null.
    /// </summary>
    private MergeGenericPopup TopGenericPopup() {
        // Pruning here is what removes popups destroyed by their own buttons. For example, with
        // [A, B] where B's object was destroyed, the list becomes [A] and A is returned.
        _genericPopups.RemoveAll(popup => popup == null);
        return _genericPopups.Count > 0 ? _genericPopups[_genericPopups.Count - 1] : null;
    }
    #endregion

    #region Board locking popups
    public void ShowIdleMoney(double money) {
        if (!_IdleMoneyPopup.IsActive) {
            GameLogic.CurrentMergeManager.BoardNotUsable();
        }
        _IdleMoneyPopup.ShowIdleMoney(money);
    }

    public void ShowAdvance(MergeItemScriptable data) {
        if (!_MergeAdvancedPopup.Active) {
            GameLogic.CurrentMergeManager.BoardNotUsable();
        }
        _MergeAdvancedPopup.ShowAdvancedPopup(data);
    }

    public void ShowWinPopup() {
        if (!_MergeWinPopup.gameObject.activeSelf) {
            GameLogic.CurrentMergeManager.BoardNotUsable();
        }
        _MergeWinPopup.ShowWinPopup();
    }

    public void ShowLevelup(PlayerLevelScriptable level) {
        if (!_PlayerLevelUpPopup.IsActive) {
            GameLogic.CurrentMergeManager.BoardNotUsable();
        }
        _PlayerLevelUpPopup.ShowPlayerLevelUpPopup(level);
    }

    public void ShowChestUpgrade(MergeItem item, int levelUpPerAd, int maxItemOffset, MergeChestUpgradePopupOrigin origin, int maxAdAmount) {
        if (!_MergeChestUpgradePopup.IsActive) {
            GameLogic.CurrentMergeManager.BoardNotUsable();
        }
        _MergeChestUpgradePopup.ShowChestUpgradePopup(item, levelUpPerAd, maxItemOffset, origin, maxAdAmount);
    }
    #endregion

    #region Back button
    /// <summary>
    /// Hands the press to the topmost open popup: the last generic one first, then the fixed ones.
    /// </summary>
    public void BackButtonLogic() {
        // A generic popup takes the press even when a fixed popup is also open. Only one popup
        // receives each press.
        MergeGenericPopup genericPopup = TopGenericPopup();
        if (genericPopup != null) {
            genericPopup.BackButtonLogic();
        }
        else if (_MergeChestUpgradePopup.IsActive) {
            _MergeChestUpgradePopup.BackButtonLogic();
        }
        else if (_PlayerLevelUpPopup.IsActive) {
            _PlayerLevelUpPopup.BackButtonLogic();
        }
        else if (_MergeAdvancedPopup.Active) {
            _MergeAdvancedPopup.BackButtonLogic();
        }
        else if (_IdleMoneyPopup.IsActive) {
            _IdleMoneyPopup.BackButtonLogic();
        }
        else if (_MergeWinPopup.gameObject.activeSelf) {
            _MergeWinPopup.BackButtonLogic();
        }
    }
    #endregion
}

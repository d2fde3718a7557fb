/*
 * Runs the in-game HUD and forwards its button events to the game's managers. Awake registers the
 * component with GameLogic and OnDestroy unregisters it, and other code reaches it through
 * GameLogic.CurrentInGameUI to push gold, damage, level, progress and notification updates. Start
 * finishes loading, refreshes progress and uses Invoke to delay caching world positions, the idle
 * money check and the ad-item check. Many methods pass straight to the shop controller or to the
 * merge and fight managers. A level-up coroutine waits on a shared flag that
 * PlayerLevelUpMergePopupDone clears.
 */
using System.Collections;
using System.Collections.Generic;
using Galnovia.LoadingManagement;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Galnovia.Helpers;
using UnityEngine.SceneManagement;
using Merge;

public class InGameUIManager : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Seconds that Start waits, through Invoke, before DelayedCheckMoney runs.
    /// </summary>
    [Header("-STATS-\nIdleMoney")]
    [SerializeField] private float _DelayIdleMoneyPopupWhenStartingGame = 1f;

    /// <summary>
    /// Not read by this class; other code gets it only through the IdleMoneyModifier property.
    /// </summary>
    [SerializeField] private float _IdleMoneyModifier = 0.01666667f;

    /// <summary>
    /// Like the modifier above, exposed read-only and not used here.
    /// </summary>
    [SerializeField] private int _IdleMoneyMaxTimeInHours = 24;

    [SerializeField] private int _IdleMoneyMinMinuteLimit = 10;

    [Header("Damage up communicate")]
    [SerializeField] private float _DamageUpCommGoUpAmount = 0.5f;
    [SerializeField] private float _DamageUpCommGoUpTime = 1.5f;
    [SerializeField] private float _DamageUpCommDelayTime = 0.5f;
    [SerializeField] private float _DamageUpCommFlyTime = 0.33f;

    [Header("Suffix to money")]
    [SerializeField] private string[] _SuffixArray;
    
    [Space(25)]
    [Header("-REFS-\nCanvas")]
    [SerializeField] private Canvas _OverlayCanvas;
    [SerializeField] private CanvasScaler _OverlayCanvasScaler;

    [SerializeField] private Canvas _WorldCanvas;
    [SerializeField] private CanvasScaler _WorldCanvasScaler;

    [Header("Damage")]
    [SerializeField] private TextMeshProUGUI _CurrentDamage;
    [SerializeField] private Animator _DamageAmountAnimator;
    [SerializeField] private Galnovia.Pooling.PoolController _DamageUpCommPoolController;
    [SerializeField] private RectTransform _DamageUpCommTarget;
    [SerializeField] private Fight.HealthBar _EnemyHealthBar;


    [Header("Gold")]
    [SerializeField] private TextMeshProUGUI[] _CurrentGold;
    [SerializeField] private Animator[] _CurrentGoldAnimator;
    [SerializeField] private RectTransform _GoldTarget;

    [Header("Attack Button")]
    [SerializeField] private Button _MainButton;
    /// <summary>
    /// Reused in rotation by AttackButtonAnimatorTriggerPressed, with
    /// _fightButtonPressedParticleCount as the index.
    /// </summary>
    [SerializeField] private GameObject[] _FightButtonPressedParticle;
    [SerializeField] private Animator _AttackButtonAnimator;
    [SerializeField] private TextMeshProUGUI _PredictedClickAmountText;
    [SerializeField] private Animator _PredictedClickAmountAnimator;
    [SerializeField] private Image _PredictedClickAmountButtonFill;

    [Header("Player level")]
    [SerializeField] private Animator _PlayerLevelAnimator;
    [SerializeField] private Image _PlayerLevelAmount;
    [SerializeField] private TextMeshProUGUI _PlayerLevelText;
    [SerializeField] private RectTransform _ExpTarget;

    [Header("Bottom Buttons")]
    [SerializeField] private Button _BuyTileButton;
    [SerializeField] private GameObject _BuyTileButtonAvailable;
    [SerializeField] private GameObject _BuyTileButtonUnavailable;
    [SerializeField] private TextMeshProUGUI _BuyTileButtonAvailableText;
    [SerializeField] private TextMeshProUGUI _BuyTileButtonUnavailableText;

    [Header("Wave info")]
    [SerializeField] private TextMeshProUGUI _StartLevelText;
    [SerializeField] private TextMeshProUGUI _EndLevelText;
    [SerializeField] private Image _WaveProgressFill;
    [SerializeField] private Image _EncounterProgressFill;
    [SerializeField] private TextMeshProUGUI _EncounterText;

    [Header("Ascend")]
    [SerializeField] private GameObject _AscendButton;
    [SerializeField] private Text _CurrentAscendCurrency;
    [SerializeField] private AscendCurrencyShop _AscendCurrencyShop;

    [Header("Notifications")]
    [SerializeField] private Animator _NotificationBossBattle;
    [SerializeField] private Animator _NotificationNewLevel;
    [SerializeField] private TextMeshProUGUI _NotificationNewLevelLevelNr;
    [SerializeField] private TextMeshProUGUI _NotificationNewLevelWorldTitle;
    [SerializeField] private Animator _NotificationBuyTile;
    [SerializeField] private Animator _NotificationShopButton;
    [SerializeField] private Animator _NotificationGridFull;
    [SerializeField] private Animator _NotificationShopItemForAd;

    [Header("Shop")]
    [SerializeField] private GameObject _ShopButtonAvailable;
    [SerializeField] private GameObject _ShopButtonUnavailable;
    [SerializeField] private MergeableItemsShopController _MergeableItemsShopController;

    [Header("Tutorial")]
    [SerializeField] private GameObject _TutorialsParent;
    [SerializeField] private RectTransform[] _FirstBoxPos;
    [SerializeField] private RectTransform[] _SecondBoxPos;
    [SerializeField] private TutorialDragToMergeAnimator _DragToMergeHelper;
    [SerializeField] private Animator _FirstBoxTutorial;
    [SerializeField] private Animator _SecondBoxTutorial;
    [SerializeField] private Animator _DragToMerge;
    [SerializeField] private Animator _SpamButtonForChests;
    [SerializeField] private Animator _TutorialBuyTile;


    /// <summary>
    /// These three points stay at zero until UpdateWorldPositionsBasedOnResolution first runs.
    /// </summary>
    private Vector3 _goldTargetWorldPoint;
    private Vector3 _expTargetMergeWorldPoint;
    private Vector3 _expTargetFightWorldPoint;


    private bool _shopOpen = false;
    /// <summary>
    /// Index of the next particle to activate; it wraps back to 0 at the array length.
    /// </summary>
    private int _fightButtonPressedParticleCount = 0;
    /// <summary>
    /// Polled every frame by PlayerLevelUpCoroutine, which resumes once the flag is false.
    /// </summary>
    private bool _playerLevelUpWaitForMergePopup = false;
    /// <summary>
    /// Taps counted during the chest tutorial; the prompt closes on the sixth tap.
    /// </summary>
    private int _tutorialSpamButtonForChestsCount = 0;
    /// <summary>
    /// Stored by TutorialBuyTile and handed back to the merge manager in Evt_TutorialBuyTile.
    /// </summary>
    private bool _tutorialBuyTileFromStart = false;



    #endregion

    #region Public properties
    public Vector3 GoldTargetWorldPoint { get { return _goldTargetWorldPoint; }}

    public Vector3 ExpTargetMergeWorldPoint { get { return _expTargetMergeWorldPoint; } }

    public Vector3 ExpTargetFightWorldPoint { get { return _expTargetFightWorldPoint; } }

    public string[] SuffixArray { get { return _SuffixArray; }}

    public float IdleMoneyModifier { get { return _IdleMoneyModifier; } }

    public int IdleMoneyMaxTimeInHours { get { return _IdleMoneyMaxTimeInHours; } }

    public int IdleMoneyMinMinuteLimit { get { return _IdleMoneyMinMinuteLimit; } }

    /// <summary>
    /// Reads the shop controller's GameObject activeSelf and does not use the _shopOpen field.
    /// </summary>
    public bool IsShopOpen { get { return _MergeableItemsShopController.gameObject.activeSelf; } }
    #endregion

    #region Unity
    /// <summary>
    /// Registering in Awake lets other objects reach this manager in their own Start.
    /// </summary>
    private void Awake()
    {
        //Call through GameLogic singleton
        GameLogic.RegisterCurrentInGameUIManager(this);
    }

    private void Start()
    {
        LoadingManager.FinishLoading();
        // Invoke finds the method by its name string, so renaming the method breaks the call
        // without a compile error.
        Invoke("UpdateWorldPositionsBasedOnResolution", 0.01f);

        UpdateProgress();
        GameLogic.CheckAscendAvailability();

        // The world-space canvas is drawn by the merge camera.
        _WorldCanvas.worldCamera = GameLogic.CurrentMergeManager.MainMergeCameraController.MainCamera;

        Invoke("DelayedCheckMoney", _DelayIdleMoneyPopupWhenStartingGame);
        Invoke("DelayedCheckItemForAd", 0.1f);
    }

    void DelayedCheckItemForAd()
    {
        CheckItemForAd();
    }

    public void CheckItemForAd()
    {
        _MergeableItemsShopController.CheckItemForAd();
    }

    private void DelayedCheckMoney()
    {
        // Idle money is only checked once the tutorial is done.
        if (GameLogic.CurrentMergeManager.TutorialDone)
        {
            GameLogic.CheckIdleMoney();
        }
    }

    private void OnDestroy()
    {
        GameLogic.UnregisterInGameUIManager(this);
    }

    public void ForceMainButtonClick()
    {
        // Runs the button's onClick listeners directly, as if the player had clicked it.
        _MainButton.onClick.Invoke();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Turns the UI anchors into world points. Each anchor goes to a screen point with a null
    /// camera, then back to world space through a scene camera. The exp anchor is converted twice,
    /// through the fight camera and the merge camera, because the two cameras give different world
    /// positions. Call it again after the resolution changes.
    /// </summary>
    public void UpdateWorldPositionsBasedOnResolution()
    {
        _goldTargetWorldPoint = RectTransformUtility.WorldToScreenPoint(null, _GoldTarget.position);
        _goldTargetWorldPoint = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToWorldPoint(_goldTargetWorldPoint);


        _expTargetFightWorldPoint = RectTransformUtility.WorldToScreenPoint(null, _ExpTarget.position);
        _expTargetFightWorldPoint = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToWorldPoint(_expTargetFightWorldPoint);

        _expTargetMergeWorldPoint = RectTransformUtility.WorldToScreenPoint(null, _ExpTarget.position);
        _expTargetMergeWorldPoint = GameLogic.CurrentMergeManager.MainMergeCameraController.MainCamera.ScreenToWorldPoint(_expTargetMergeWorldPoint);
    }

    #region Progress
    /// <summary>
    /// Labels are 1-based: CurrentFightLevel 0 shows "1" to "2". The wave fill counts waves done,
    /// so wave 2 of 5 gives 0.4 and the text "2 / 5". The encounter fill counts what remains, so
    /// encounter 1 of 5 gives (5 - 1) / 5 = 0.8.
    /// </summary>
    public void UpdateProgress()
    {
        _StartLevelText.text = (GameLogic.CurrentFightLevel + 1).ToString();
        _EndLevelText.text = (GameLogic.CurrentFightLevel + 2).ToString();
        _WaveProgressFill.fillAmount = (float)GameLogic.CurrentWaveInLevel / (float)GameLogic.CurrentFightManager.CurrentLevelScriptable.WaveScriptables.Length;

        _EncounterText.text = GameLogic.CurrentWaveInLevel + " / " + GameLogic.CurrentFightManager.CurrentLevelScriptable.WaveScriptables.Length;
        _EncounterProgressFill.fillAmount = (float)(GameLogic.CurrentFightManager.CurrentWaveScriptable.Encounters.Length - GameLogic.CurrentEncounterInWave) / (float)GameLogic.CurrentFightManager.CurrentWaveScriptable.Encounters.Length;
    }
    #endregion

    #region Merge Shop
    public void InitializeMergableItemsShopController(MergeableItemsShop shopLogic, List<string> itemsForAdvert, Action<string> onBuyButtonClick, Action<string> onTryingToBuyNotAffordableItem, Action<string> onTryingToBuyLockedItem, Action<string> onAdvertClick)
    {
        _MergeableItemsShopController.Initialize(shopLogic, itemsForAdvert, onBuyButtonClick, onTryingToBuyNotAffordableItem, onTryingToBuyLockedItem, onAdvertClick);
    }

    public void UpdateMergableItemsShopEntries()
    {
        _MergeableItemsShopController.SetDataToAllEntries();
    }
    #endregion

    #region Gold

    /// <summary>
    /// Only the instant path changes anything; with instant false the call leaves the display as it
    /// is. Every gold label gets the suffixed target amount, and the shop entries are redrawn
    /// afterwards.
    /// </summary>
    public void UpdateGold(double previousAmount, double targetAmount, bool instant)
    {
        if (instant)
        {

            for (int i = 0; i < _CurrentGold.Length; i++)
            {
                _CurrentGold[i].text = targetAmount.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray);

                // Only animators that are active in the hierarchy get the trigger.
                if (_CurrentGoldAnimator[i].gameObject.activeInHierarchy)
                {
                    _CurrentGoldAnimator[i].SetTrigger("UpdateGold");
                }

            }

            UpdateMergableItemsShopEntries();

        }
    }
    #endregion

    #region Gifts

    #region Chest upgrade popup
    /// <summary>
    /// These six chest-upgrade methods pass their argument straight to the shop controller.
    /// </summary>
    public void ItemBoughtCheckUpgradeChestPopup(MergeItem item)
    {
        _MergeableItemsShopController.ItemBoughtCheckUpgradeChestPopup(item);
    }

    public void ItemShopGiftCheckUpgradeChestPopup(MergeItem item)
    {
        _MergeableItemsShopController.ItemShopGiftCheckUpgradeChestPopup(item);
    }

    public void ItemBonusDropCheckUpgradeChestPopup(MergeItem item)
    {
        _MergeableItemsShopController.ItemBonusDropCheckUpgradeChestPopup(item);
    }

    public void ChestUpgradedFromBuying(bool success)
    {
        _MergeableItemsShopController.ChestUpgradedFromBuying(success);
    }

    public void ChestUpgradedFromGift(bool success)
    {
        _MergeableItemsShopController.ChestUpgradedFromGift(success);
    }

    public void ChestUpgradedFromBonusDrop(bool success)
    {
        _MergeableItemsShopController.ChestUpgradedFromBonusDrop(success);
    }
    #endregion

    #endregion

    #region Experience
    public void UpdateExperience(float fillAmount)
    {
        // Fires the bump animation, then sets the bar to the new fill fraction.
        _PlayerLevelAnimator.SetTrigger("AddXP");
        _PlayerLevelAmount.fillAmount = fillAmount;
    }
    #endregion

    #region Notifications

    public void NotificationNextLevel(int lvl, string worldName)
    {
        // lvl is 0-based, so 0 is shown as "Level 1".
        _NotificationNewLevelLevelNr.text = "Level " + (lvl + 1);
        _NotificationNewLevelWorldTitle.text = worldName;
        // Switching the object off and on restarts its animator from the default state.
        // Update(0.001f) then steps the animator at once, so the first rendered frame already
        // shows the animation.
        _NotificationNewLevel.gameObject.SetActive(false);
        _NotificationNewLevel.gameObject.SetActive(true);
        _NotificationNewLevel.Update(0.001f);
    }

    public void NotificationBossBattle()
    {
        _NotificationBossBattle.gameObject.SetActive(false);
        _NotificationBossBattle.gameObject.SetActive(true);
        _NotificationBossBattle.Update(0.001f);
    }

    /// <summary>
    /// Showing activates the object only when it is hidden. Hiding only sets the "Disappear"
    /// trigger and does not deactivate the object here. Repeated calls with the same value do
    /// nothing, because of the activeSelf checks.
    /// </summary>
    public void NotificationBuyTile(bool active)
    {
        if (active)
        {
            if (!_NotificationBuyTile.gameObject.activeSelf)
            {
                _NotificationBuyTile.gameObject.SetActive(true);
                _NotificationBuyTile.Update(0.001f);
            }
        }
        else
        {
            if (_NotificationBuyTile.gameObject.activeSelf)
            {
                _NotificationBuyTile.SetTrigger("Disappear");
            }
        }
    }

    /// <summary>
    /// Uses the same show and "Disappear" pattern as NotificationBuyTile.
    /// </summary>
    public void NotificationShopItemForAd(bool active)
    {
        if (active)
        {
            if (!_NotificationShopItemForAd.gameObject.activeSelf)
            {
                _NotificationShopItemForAd.gameObject.SetActive(true);
                _NotificationShopItemForAd.Update(0.001f);
            }
        }
        else
        {
            if (_NotificationShopItemForAd.gameObject.activeSelf)
            {
                _NotificationShopItemForAd.SetTrigger("Disappear");
            }
        }
    }

    /// <summary>
    /// Uses the same show and "Disappear" pattern as NotificationBuyTile.
    /// </summary>
    public void NotificationShopButton(bool active)
    {
        if (active)
        {
            if (!_NotificationShopButton.gameObject.activeSelf)
            {
                _NotificationShopButton.gameObject.SetActive(true);
                _NotificationShopButton.Update(0.001f);   
            }
        }
        else
        {
            if (_NotificationShopButton.gameObject.activeSelf)
            {
                _NotificationShopButton.SetTrigger("Disappear");
            }
        }
    }

    /// <summary>
    /// Uses the same show and "Disappear" pattern as NotificationBuyTile.
    /// </summary>
    public void NotificationGridFull(bool active)
    {
        if (active)
        {
            if (!_NotificationGridFull.gameObject.activeSelf)
            {
                _NotificationGridFull.gameObject.SetActive(true);
                _NotificationGridFull.Update(0.001f);
            }
        }
        else
        {
            if (_NotificationGridFull.gameObject.activeSelf)
            {
                _NotificationGridFull.SetTrigger("Disappear");
            }
        }
    }

    #endregion

    #region Combat
    public void SetHealthBar(float proc)
    {
        _EnemyHealthBar.SetHealthBar(proc);
    }

    /// <summary>
    /// The instant path only sets the level label, which is 1-based. The animated path stops any
    /// level-up sequence still running and starts a new one, so only one sequence waits at a time.
    /// </summary>
    public void UpdatePlayerLevel(int previousAmount, int targetAmount, bool instant, bool fromMergingNewItem)
    {
        if (instant)
        {
            _PlayerLevelText.text = (targetAmount + 1).ToString();
        }
        else
        {
            if (_playerLevelUpCoroutine != null)
            {
                StopCoroutine(_playerLevelUpCoroutine);
            }

            _playerLevelUpCoroutine = PlayerLevelUpCoroutine(targetAmount, fromMergingNewItem);
            StartCoroutine(_playerLevelUpCoroutine);
        }
    }

    private IEnumerator _playerLevelUpCoroutine;

    /// <summary>
    /// Waits, when an advanced merge popup is open, until PlayerLevelUpMergePopupDone clears the
    /// flag. It then stops the fight and shows the level-up popup for GameLogic.CurrentPlayerLevel
    /// rather than for targetLevel. The first step overwrites the flag, so the done signal must
    /// come after this coroutine has started.
    /// </summary>
    private IEnumerator PlayerLevelUpCoroutine(int targetLevel, bool fromMergingNewItem)
    {
        if (MergePopupManager.Instance.IsAdvancedPopupActive)
        {
            _playerLevelUpWaitForMergePopup = true;
        }
        else
        {
            _playerLevelUpWaitForMergePopup = false;
        }

        while (_playerLevelUpWaitForMergePopup)
        {
            yield return null;
        }

        GameLogic.CurrentFightManager.PlayerLevelUpStopFighting();

        MergePopupManager.Instance.ShowLevelup(GameLogic.CurrentPlayerLevel);
    }

    public void HideDamageAmount()
    {
        _DamageAmountAnimator.gameObject.SetActive(false);
    }

    public void ShowDamageAmount()
    {
        _DamageAmountAnimator.gameObject.SetActive(true);
    }

    public void ShowLevelBar()
    {
        _PlayerLevelAnimator.gameObject.SetActive(true);
    }

    public void HideLevelBar()
    {
        _PlayerLevelAnimator.gameObject.SetActive(false);
    }

    /// <summary>
    /// A delay of zero or less clears the waiting flag at once; a positive delay clears it through
    /// Invoke after that many seconds. The coroutine resumes on the frame after the flag clears.
    /// </summary>
    public void PlayerLevelUpMergePopupDone(float delay)
    {
        if (delay <= 0)
        {
            _playerLevelUpWaitForMergePopup = false;
        }
        else
        {
            Invoke("PlayerLevelUpMergePopupDoneDelayed", delay);
        }

    }

    public void PlayerLevelUpMergePopupDoneDelayed()
    {
        _playerLevelUpWaitForMergePopup = false;
    }


    #endregion

    #region Weapons

    public void UpdateDamage()
    {
        // Rounds the damage to a whole number before adding the suffix; Math.Round uses banker's
        // rounding, so 12.5 shows as 12 and 13.5 shows as 14.
        _CurrentDamage.text = Math.Round(GameLogic.CurrentMergeManager.CurrentWeaponDamage, 0).ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray);
        _DamageAmountAnimator.SetTrigger("Bump");
    }

    public void UpdateClickAmountTenHitsLootSystem(int amount, float fillAmount)
    {
        // The counter is activated on first use and stepped at once so it shows immediately.
        if (!_PredictedClickAmountAnimator.gameObject.activeSelf)
        {
            _PredictedClickAmountAnimator.gameObject.SetActive(true);
            _PredictedClickAmountAnimator.Update(0.001f);
        }


        // Negative counts are shown as 0, so -3 displays "0".
        if (amount < 0)
        {
            amount = 0;
        }
        _PredictedClickAmountText.text = amount.ToString();
        _PredictedClickAmountButtonFill.fillAmount = fillAmount;
    }

    /// <summary>
    /// Shows the affordable or the unaffordable button. Both labels get the same price, taken from
    /// NextTileCost at index GameLogic.TilesBought, so either visible state shows it. When no next
    /// tile exists, the unaffordable state shows "MAX".
    /// </summary>
    public void UpdateTileCost()
    {
        if (GameLogic.CurrentMergeManager.NextTileExists)
        {
            if (GameLogic.CurrentMergeManager.NextTileHaveEnoughMoney)
            {
                _BuyTileButtonAvailable.SetActive(true);
                _BuyTileButtonUnavailable.SetActive(false);
            }
            else
            {
                _BuyTileButtonAvailable.SetActive(false);
                _BuyTileButtonUnavailable.SetActive(true);
            }

            _BuyTileButtonAvailableText.text = GameLogic.CurrentMergeManager.NextTileCost[GameLogic.TilesBought].ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray);
            _BuyTileButtonUnavailableText.text = GameLogic.CurrentMergeManager.NextTileCost[GameLogic.TilesBought].ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray);
        }
        else
        {
            _BuyTileButtonAvailable.SetActive(false);
            _BuyTileButtonUnavailable.SetActive(true);

            _BuyTileButtonAvailableText.text = "MAX";
            _BuyTileButtonUnavailableText.text = "MAX";
        }
    }

    public void Evt_FightButtonPressed()
    {
        GameLogic.CurrentFightManager.FightButtonPressed();
    }

    public void Evt_ShopButtonPressed()
    {
        AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
        _MergeableItemsShopController.OpenShop();
    }

    public void ForceCloseShop()
    {
        _MergeableItemsShopController.CloseShop();
    }

    /// <summary>
    /// Each press activates the next particle object in turn; with three objects the index runs 0,
    /// 1, 2, 0. The objects are not deactivated here.
    /// </summary>
    public void AttackButtonAnimatorTriggerPressed()
    {
        AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.MainButtonSound);
        _AttackButtonAnimator.SetTrigger("Pressed");
        _FightButtonPressedParticle[_fightButtonPressedParticleCount].SetActive(true);
        _fightButtonPressedParticleCount++;
        if (_fightButtonPressedParticleCount >= _FightButtonPressedParticle.Length)
        {
            _fightButtonPressedParticleCount = 0;
        }
    }

    #endregion

    public void PlayNotEnoughMoneyAnim()
    {
        // Plays the not-enough-money animation only on gold counters that are active in the
        // hierarchy.
        for (int i = 0; i < _CurrentGoldAnimator.Length; i++)
        {
            if (_CurrentGoldAnimator[i].gameObject.activeInHierarchy)
            {
                _CurrentGoldAnimator[i].SetTrigger("NotEnoughMoney");
            }
        }
    }

    public void SetShopMergableItemsForAdverts(List<string> items)
    {
        _MergeableItemsShopController.SetItemsForAdvert(items);
    }

    #region UI Events
    public void OpenGameView()
    {
    }

    public void HideGameView()
    {
    }
    #endregion

    #region Tile

    public void Evt_BuyTile()
    {
        GameLogic.CurrentMergeManager.TryToBuyTile();
    }

    #endregion

    #region Util


    /// <summary>
    /// The pool must hand out MergeDamageUpComm objects; the as-cast gives null for any other type,
    /// and the call then throws.
    /// </summary>
    public void DamageUp(double damageAmount, Vector3 position)
    {
        (_DamageUpCommPoolController.GetObject(true) as MergeDamageUpComm).SetupDamageUpComm(damageAmount, position, _DamageUpCommGoUpAmount, _DamageUpCommTarget.position, _DamageUpCommGoUpTime, _DamageUpCommDelayTime, _DamageUpCommFlyTime);
    }


    #region Shop

    /// <summary>
    /// Always hides the unavailable state. It returns true only when the available state switches
    /// from hidden to shown, so callers can react once to that change.
    /// </summary>
    public bool ShopButtonAvailable()
    {
        _ShopButtonUnavailable.SetActive(false);
        if (!_ShopButtonAvailable.activeSelf)
        {
            _ShopButtonAvailable.SetActive(true);
            return true;
        }

        return false;
    }

    public void ShopButtonUnavailable()
    {
        _ShopButtonUnavailable.SetActive(true);
        _ShopButtonAvailable.SetActive(false);
    }

    public bool CheckShopButtonAvailability()
    {
        return _MergeableItemsShopController.CheckShopButtonAvailability();
    }

    #endregion

    #region Ascend

    public void UpdateAscendButton(bool available)
    {
        _AscendButton.SetActive(available);
    }

    public void UpdateAscendCurrency(double previousAmount, double amount, bool instant)
    {
        if (instant)
        {
            // The amount is cast to float and rounded to a whole number; with instant false the
            // label is not changed.
            _CurrentAscendCurrency.text = Mathf.RoundToInt((float)amount).ToString();
        }
    }

    public void Evt_AscendButton()
    {
        GameLogic.AscendUp();
    }

    /// <summary>
    /// Stops any countdown already running before starting the new one.
    /// </summary>
    public void ShopItemForAdStartCounting(int seconds)
    {
        if (_shopItemForAdTimerCoroutine != null)
        {
            StopCoroutine(_shopItemForAdTimerCoroutine);
        }

        _shopItemForAdTimerCoroutine = ShopItemForAdTimerCoroutine(seconds);
        StartCoroutine(_shopItemForAdTimerCoroutine);
    }

    private IEnumerator _shopItemForAdTimerCoroutine;

    /// <summary>
    /// Calls the shop controller's tick, then waits one real-time second, so the countdown ignores
    /// Time.timeScale. It ends early when the tick returns true. With seconds 3, ticks happen at 0,
    /// 1 and 2 seconds. With 0 nothing runs.
    /// </summary>
    private IEnumerator ShopItemForAdTimerCoroutine(int seconds)
    {
        for (int i = 0; i < seconds; i++)
        {
            if (!_MergeableItemsShopController.ShopItemForAdTimerOneSecond())
            {
                yield return new WaitForSecondsRealtime(1);
            }
            else
            {
                yield break;
            }
        }
    }


    public void Evt_AscendCurrencyShopButton()
    {
        _AscendCurrencyShop.AscendCurrencyShopButton();
    }


    #endregion

    #endregion

    #region Tutorials

    public void TutorialsOn()
    {
        _TutorialsParent.SetActive(true);
    }

    public void TutorialsOff()
    {
        _TutorialsParent.SetActive(false);
    }

    /// <summary>
    /// Moves every first-box marker and the drag-to-merge start point to the same world position.
    /// </summary>
    public void TutorialSetFirstBoxPosition(Vector3 firstBoxPos)
    {
        for (int i = 0; i < _FirstBoxPos.Length; i++)
        {
            _FirstBoxPos[i].position = firstBoxPos;
        }

        _DragToMergeHelper.SetStartPos(firstBoxPos);
    }

    public void TutorialSetSecondBoxPosition(Vector3 secondBoxPos)
    {
        for (int i = 0; i < _SecondBoxPos.Length; i++)
        {
            _SecondBoxPos[i].position = secondBoxPos;
        }
    }


    public void TutorialFirstBoxSpawn(float delay)
    {
        StartCoroutine(TurnOnFirstBoxSpawnTutorial(delay));
    }

    /// <summary>
    /// Waits in scaled time, so a paused timeScale delays the prompt.
    /// </summary>
    IEnumerator TurnOnFirstBoxSpawnTutorial(float delay)
    {
        yield return new WaitForSeconds(delay);
        _FirstBoxTutorial.gameObject.SetActive(true);
        _FirstBoxTutorial.Update(0.001f);
    }

    /// <summary>
    /// The merge manager is told about the tap before the prompt is hidden.
    /// </summary>
    public void Evt_TutorialTapToOpenChest()
    {
        GameLogic.CurrentMergeManager.Evt_TutorialTapToOpenChest();
        _FirstBoxTutorial.gameObject.SetActive(false);
    }


    public void TutorialSecondBoxSpawn()
    {
        _SecondBoxTutorial.gameObject.SetActive(true);
        _SecondBoxTutorial.Update(0.001f);
    }

    public void Evt_TutorialTapSecondChest()
    {
        GameLogic.CurrentMergeManager.Evt_TutorialTapSecondChest();
        _SecondBoxTutorial.gameObject.SetActive(false);
    }


    public void TutorialDragToMerge()
    {
        _DragToMerge.gameObject.SetActive(true);
        _DragToMerge.Update(0.001f);
    }

    public void Evt_TutorialDragToMergePointerDown()
    {
        GameLogic.CurrentMergeManager.Evt_TutorialDragToMergePointerDown();
    }

    public void Evt_TutorialDragToMergePointerUp()
    {
        // The drag prompt closes only when the merge manager reports that the drag succeeded.
        if (GameLogic.CurrentMergeManager.Evt_TutorialDragToMergePointerUp())
        {
            _DragToMerge.gameObject.SetActive(false);
        }
    }


    public void TutorialSpamButtonForChests()
    {
        _SpamButtonForChests.gameObject.SetActive(true);
        _SpamButtonForChests.Update(0.001f);
    }

    /// <summary>
    /// Each tap plays the attack button feedback and notifies the fight manager. Once the count
    /// passes 5, which is on the sixth tap, the prompt closes and the merge manager is told.
    /// </summary>
    public void Evt_TutorialSpamButtonForChests()
    {
        GameLogic.CurrentInGameUI.AttackButtonAnimatorTriggerPressed();
        GameLogic.CurrentFightManager.Evt_TutorialSpamButtonForChests();
        _tutorialSpamButtonForChestsCount++;
        if (_tutorialSpamButtonForChestsCount > 5)
        {
            _SpamButtonForChests.gameObject.SetActive(false);
            GameLogic.CurrentMergeManager.Evt_SpamButtonForChests();
        }
    }


    /// <summary>
    /// Forces the affordable button state whatever the player's gold.
    /// </summary>
    public void TutorialBuyTile(bool fromStart)
    {
        _BuyTileButtonAvailable.SetActive(true);
        _BuyTileButtonUnavailable.SetActive(false);

        _tutorialBuyTileFromStart = fromStart;
        _TutorialBuyTile.gameObject.SetActive(true);
        _TutorialBuyTile.Update(0.001f);
    }

    /// <summary>
    /// First adds gold equal to the first tile's cost, then clicks the buy button so that the
    /// normal purchase path runs with enough money. Only after that does it tell the merge manager,
    /// passing the stored fromStart value.
    /// </summary>
    public void Evt_TutorialBuyTile()
    {
        _TutorialBuyTile.gameObject.SetActive(false);
        GameLogic.AddGold(GameLogic.CurrentMergeManager.NextTileCost[0], true, false);
        _BuyTileButton.onClick.Invoke();
        GameLogic.CurrentMergeManager.Evt_TutorialBuyTile(_tutorialBuyTileFromStart);
    }

    #endregion

    #endregion
}

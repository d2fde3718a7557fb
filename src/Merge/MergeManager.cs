/*
 * Runs the merge board scene. It keeps the MergeItem objects and tiles on screen in step with a
 * MergeLogicCore that owns the cell data. It turns taps and drags into opening chests, moving,
 * swapping and merging items, and it spawns new items from loot, shop purchases, gifts and ads.
 * Start builds the core, then the shop, then the grid, and then restores or begins a numbered
 * tutorial whose step is saved in ObscuredPrefs each time it advances. Two dictionaries map
 * positions to items and back, and they must change together. Board input is gated by a counter of
 * reasons the board is unusable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

using Firebase.Analytics;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia.Interfaces;
using TMPro;
using GameAnalyticsSDK;

namespace Merge
{
	/// <summary>
	/// Implements ICoroutable by forwarding to MonoBehaviour's own coroutine methods, so code that
	/// holds this object as an ICoroutable can run coroutines on this component.
	/// </summary>
	public class MergeManager : MonoBehaviour, ICoroutable
	{
        #region Constants
		public const string ADS_BLOCKER_KEY = "mergeableItemsAdsBlocker";
		/// <summary>
		/// ObscuredPrefs key for the last tutorial step reached; if the key is absent,
		/// CheckTutorial treats the tutorial as never started.
		/// </summary>
		public const string PREFSNAME_TUTORIAL_STEP = "TutorialStep";
        #endregion
        #region Stats
		[Header("Debug")]
		public double _Editor_AddToDamage = 0;
		[Header("Stats")]
		[SerializeField] private float 	_LootBoxFlyingDuration = 0.6f;
		[SerializeField] private float	_MergeableItemsPricesCoefficient = 1.15f;
		/// <summary>
		/// Seconds the grid must stay full before NotificationBuyTileCheck looks at whether to show
		/// the buy-tile prompt.
		/// </summary>
		[SerializeField] private float	_NotificationBuyTileTimerMax = 30f;
		#endregion
        #region Refs
		[Header("Refs")]

		[SerializeField] private MergeMapCreator	_Map;
		[SerializeField] private Transform			_PlaceToSpawn;
		[SerializeField] private MergeableItemsContainer _MergeableItems;
		[SerializeField] private MergeItem			_BoxPrefab;
		[SerializeField] private MergeItem			_BonusPrefab;
		[SerializeField] private MergeItem			_GiftPrefab;
		[SerializeField] private MergeItem			_OrderPrefab;
		[SerializeField] private MergeItem			_ItemPrefab;
		/// <summary>
		/// Price of each extra tile, indexed by GameLogic.TilesBought. For example, {100, 250} with
		/// one tile already bought gives a next cost of 250; once TilesBought reaches the array
		/// length, no more tiles can be bought.
		/// </summary>
		[SerializeField] private int[]				_NextTileCost;
        #endregion
        #region Debug
		/// <summary>
		/// Maps each position to the MergeItem spawned there, and itemsPosition holds the inverse.
		/// RegisterNewItem and UnregisterItem change both maps, and Dictionary.Add throws on a key
		/// that is already present, so an entry must be removed before it is added again somewhere
		/// else.
		/// </summary>
		private Dictionary<MergeGridPosition, MergeItem>			items = new Dictionary<MergeGridPosition, MergeItem>();
		private Dictionary<MergeItem, MergeGridPosition>			itemsPosition = new Dictionary<MergeItem, MergeGridPosition>();
        #endregion
        #region Privates
        #endregion
		private MergeItem 											_tutorialFirstBox;
		private MergeItem 											_tutorialSecondBox;
		/// <summary>
		/// Starts at -1 and stays there until the first box appears, then moves through 0 to 7 as
		/// each tutorial handler advances it. Step 5 ends the guided part, 6 is the buy-tile prompt
		/// and 7 means a tile was bought.
		/// </summary>
		private int 												_tutorialStep = -1;
		private DateTime											_pauseTime;
		private bool												_paused;
		/// <summary>
		/// Null until Start runs; IsGridFull treats a null core as a full grid.
		/// </summary>
		private MergeLogicCore										_core;
		/// <summary>
		/// Indexed [row, column]; a slot is null where the core has no cell.
		/// </summary>
		private MergeGameTile										[,] tiles;
		private MergeItem											_currentlySelectedItem;
		private MergeableItemsShop									_mergeableItemsShop;
		private float												_notificationBuyTileTimer = 0f;
		/// <summary>
		/// Number of reasons the board should ignore input right now. BoardNotUsable raises it,
		/// BoardUsable lowers it, and it never goes below zero.
		/// </summary>
		private int													_boardNotUsableReasonCount = 0;
		private bool												_tutorialDone = false;
		/// <summary>
		/// Holds the item that received the last merge; MergeCells compares the next dragged item
		/// against it to decide whether a merge continues a combo.
		/// </summary>
		private MergeItem											_lastMergedItem = null;
		private int													_comboMergeCount = 0;
        #region Properties
		/// <summary>
		/// Returns the scriptable of the highest item level the core reports, or null when that
		/// level is negative. The core is queried twice on each read.
		/// </summary>
		public MergeItemScriptable		CurrentWeapon			{ get { if (_core.GetGridItemHighestLevel() >= 0) return _MergeableItems.MergeableItems[_core.GetGridItemHighestLevel()]; 	else return null; } }
		/// <summary>
		/// Chooses between two damage rules. Either it totals all ITEM cells and scales the total
		/// by the player's global modifier and the damage upgrade, or it uses the strongest item
		/// alone. For example, items dealing 10 and 20 with modifiers 1.5 and 2 give 30 × 1.5 × 2 =
		/// 90; each modifier is cast to float before multiplying.
		/// </summary>
		public double					CurrentWeaponDamage		{
			get 
			{ 
				bool damageSum = GameLogic.CurrentFightManager.DamageIsSumOfAllItems;

				if (damageSum) {
					double damageCalculation = DamageSumOfAllItems();
					damageCalculation *= (float)GameLogic.CurrentPlayerLevel.GlobalDamageMod;
					damageCalculation *= (float)ProgressInfo.GetUpgrade("UPGRADE_DAMAGEMOD").CurrentUpgradeValue;
					return damageCalculation;
				}
				else 
					return CurrentWeapon != null ? CurrentWeapon.Damage : 0;
			}
		}
		public MergeableItemsContainer	MergeableItems			{ get { return _MergeableItems; 																} }
		public MergeCameraController	MainMergeCameraController { get { return _Map.MainMergeCameraController; } }
		/// <summary>
		/// True when no BOX cell is on the board, which includes an empty board; CheckTutorial uses
		/// it to decide whether to spawn the first tutorial box.
		/// </summary>
		public bool 					NoBasicBoxes				{ get 
			{ 
				foreach(KeyValuePair<MergeGridPosition, MergeItem> entry in items) {
					if (entry.Value.MyMergeCellType == MergeCellType.BOX) {
						return false;
					}
				}
				return true;
			}
		}
		/// <summary>
		/// True only when every entry is an ITEM, so any box, bonus, gift or order makes it false;
		/// an empty board gives true.
		/// </summary>
		public bool 					NoChestsOfAllKinds				{ get 
			{ 
				foreach(KeyValuePair<MergeGridPosition, MergeItem> entry in items) {
					if (entry.Value.MyMergeCellType != MergeCellType.ITEM) {
						return false;
					}
				}
				return true;
			}
		}
		/// <summary>
		/// Compares every pair of different positions by Level alone, whatever their cell type. An
		/// empty board or a board with one item gives true, and the work grows with the square of
		/// the item count.
		/// </summary>
		public bool						NoTwoSameItems			{ get
			{ 
				foreach(KeyValuePair<MergeGridPosition, MergeItem> entry1 in items) {
                    foreach(KeyValuePair<MergeGridPosition, MergeItem> entry2 in items) {
                    	if ((entry1.Key != entry2.Key) && (entry1.Value.Level == entry2.Value.Level)) {
                    		return false;
                    	}
                    }
                }
				return true;
			}
		}
		public bool						NextTileExists			{ get { return GameLogic.TilesBought < _NextTileCost.Length;									} }
		/// <summary>
		/// Indexes _NextTileCost directly, like CurrentNextTileCost, so it is in range only while
		/// NextTileExists is true; NextTileAvailable checks that first.
		/// </summary>
		public bool						NextTileHaveEnoughMoney	{ get { return GameLogic.GoldAmount >= _NextTileCost[GameLogic.TilesBought];					} }
		public bool						NextTileAvailable		{ get { if (NextTileExists) return NextTileHaveEnoughMoney;	else return false;									} }
		public int						CurrentNextTileCost		{ get { return _NextTileCost[GameLogic.TilesBought];														} }
		public int[]					NextTileCost			{ get { return _NextTileCost;																				} }
		public int						ItemsHighestLevel		{ get { return _core.ItemsHighestLevel;  																	} }
		public bool						TutorialDone			{ get { return _tutorialDone;  																	} }
		#endregion
		#region Events
		public static event System.Action<int> 				EventItemsMerged;
		public static event System.Action					EventGameWon;
		public static event System.Action<bool>				OnRewardedReadyToWatch;
		public static event System.Action<int> 				EventNewLevelUnlocked;
		public static event System.Action<string, int>		OnMergeableItemGotForAd;
		#endregion
		#region Coroutines
		#endregion
		#region Life Cycle
		/// <summary>
		/// Registers with GameLogic in Awake so the manager is available before any Start runs, and
		/// clears the lock counter.
		/// </summary>
		private void Awake()
		{
			GameLogic.RegisterCurrentMergeManager(this);
			_boardNotUsableReasonCount = 0;
		}

		private void Start()
		{
			int numBoxesToBonus = 5;
			int bonusMaxLevel = 6 + 3;
			int bonusMaxLevelOffset = 4;
			// The core receives OnNewCellAdded and OnNewItemLevelUnlocked as callbacks, so this
			// class reacts when the core adds a cell or unlocks a level.
			_core = new MergeLogicCore(this, _MergeableItems.MergeableItems.ToArray(), numBoxesToBonus, bonusMaxLevel, bonusMaxLevelOffset, OnNewCellAdded, OnNewItemLevelUnlocked);
			// The core must already exist here, because GetMergeableItemsShopLevel reads the
			// highest level on the grid.
			_mergeableItemsShop = new MergeableItemsShop(_MergeableItems.MergeableItems, 1, GetMergeableItemsShopLevel(), _MergeableItemsPricesCoefficient);
			GameLogic.CurrentInGameUI.InitializeMergableItemsShopController(_mergeableItemsShop, GetMergableItemsForAd(), OnBuyMergableItemButtonClick, OnTryingToBuyNotAffordableItem, OnTryingToBuyLockedItem, OnMergableItemForAdClick);

			// Must run before UpdateTilesLook and CheckTutorial, because both read the tiles array
			// and the items map that it fills.
			InitializeGrid();
			UpdateTilesLook(true);
			CheckTutorial();
			GameLogic.CurrentInGameUI.UpdateTileCost();
			// Invoke finds StartMusic by its name as a string, so renaming that method would stop
			// the music without any error.
			Invoke("StartMusic", 2f);
		}

		void StartMusic()
		{
			AudioLogic.AudioManager.PlayMusic(ProgressInfo.WorldInfo.Music);
		}

		/// <summary>
		/// Turns the item's row and column into a grid position and lets the core raise that cell
		/// to the given level; the MergeItem itself is not touched here.
		/// </summary>
		public void UpgradeItemInGridToLevel(MergeItem target, int level)
		{
			MergeGridPosition position = new MergeGridPosition(target.Row, target.Column);
			_core.UpgradeItemInGridToLevel(position, level);
		}

		private void Update()
		{
			NotificationBuyTileCheck();
			// At tutorial step 2, while an item is held, the first tutorial box follows the
			// pointer, converted from screen space to world space each frame.
			if (_tutorialStep == 2 && _currentlySelectedItem != null)
			{
				_tutorialFirstBox.FollowTouch(MainMergeCameraController.MainCamera.ScreenToWorldPoint(Input.mousePosition));
			}
		}

		private void OnDestroy()
		{
			GameLogic.UnregisterMergeManager(this);
		}
		#endregion
		#region Class Methods
		/// <summary>
		/// Locks the board first; only the default branch (saved step 5, step 7 or any other value)
		/// unlocks it. With no saved step, the first box spawns after two seconds only if the board
		/// deals no damage and has no boxes. Saved steps 0 to 2 expect boxes at (1,1) and (1,2) and
		/// throw if either is missing.
		/// </summary>
		public void CheckTutorial() {
			BoardNotUsable();
			GameLogic.CurrentInGameUI.TutorialsOn();
			_tutorialDone = false;
			if (!ObscuredPrefs.HasKey(PREFSNAME_TUTORIAL_STEP)) {
				if ((CurrentWeaponDamage == 0) && (NoBasicBoxes))
					StartCoroutine(FirstBoxSpawn(2f));
			}
			else {
				_tutorialStep = ObscuredPrefs.GetInt(PREFSNAME_TUTORIAL_STEP, 0);
				switch(_tutorialStep) {
					case 0: {
						_tutorialFirstBox = items[new MergeGridPosition(1, 1)];
						GameLogic.CurrentInGameUI.TutorialSetFirstBoxPosition(MainMergeCameraController.MainCamera.WorldToScreenPoint(_tutorialFirstBox.transform.position));
						// Shows the hint again almost at once, instead of after the 0.3 s delay
						// used when the box first spawns.
						GameLogic.CurrentInGameUI.TutorialFirstBoxSpawn(0.01f);
						break;
					}
					case 1:
						_tutorialFirstBox = items[new MergeGridPosition(1, 1)];
						GameLogic.CurrentInGameUI.TutorialSetFirstBoxPosition(MainMergeCameraController.MainCamera.WorldToScreenPoint(_tutorialFirstBox.transform.position));
						_tutorialSecondBox = items[new MergeGridPosition(1, 2)];
						GameLogic.CurrentInGameUI.TutorialSetSecondBoxPosition(MainMergeCameraController.MainCamera.WorldToScreenPoint(_tutorialSecondBox.transform.position));
						GameLogic.CurrentInGameUI.TutorialSecondBoxSpawn();
						break;
					case 2:
						_tutorialFirstBox = items[new MergeGridPosition(1, 1)];
						GameLogic.CurrentInGameUI.TutorialSetFirstBoxPosition(MainMergeCameraController.MainCamera.WorldToScreenPoint(_tutorialFirstBox.transform.position));
						_tutorialSecondBox = items[new MergeGridPosition(1, 2)];
						GameLogic.CurrentInGameUI.TutorialSetSecondBoxPosition(MainMergeCameraController.MainCamera.WorldToScreenPoint(_tutorialSecondBox.transform.position));
						GameLogic.CurrentInGameUI.TutorialDragToMerge();
						break;
					case 3:
						MergePopupManager.Instance.ShowAdvance(_MergeableItems.MergeableItems[1]);
						break;
					case 4:
						GameLogic.CurrentInGameUI.TutorialSpamButtonForChests();
						break;
						// Reopens the buy-tile prompt with true; NotificationBuyTileCheck opens it
						// with false.
						case 6:
						GameLogic.CurrentInGameUI.TutorialBuyTile(true);
						break;
					// Ends the tutorial for any step without its own case: unlocks the board,
					// hides the tutorial UI and spawns an enemy.
					default:
						BoardUsable();
						GameLogic.CurrentInGameUI.TutorialsOff();
						GameLogic.CurrentFightManager.SpawnEnemy(2f);
						_tutorialDone = true;
						break;
				}
			}
		}

		/// <summary>
		/// Drops every outstanding lock at once, then applies the result.
		/// </summary>
		public void BoardNotUsableReset() {
			_boardNotUsableReasonCount = 0;
			CheckIfBoardUsable();
		}

		public void BoardNotUsable() {
			_boardNotUsableReasonCount++;
			CheckIfBoardUsable();
		}

		public void BoardUsable() {
			// Clamped at zero so extra unlock calls cannot bank credit that would cancel a later
			// lock.
			_boardNotUsableReasonCount--;
			if (_boardNotUsableReasonCount < 0)
				_boardNotUsableReasonCount = 0;
			CheckIfBoardUsable();
		}

		void CheckIfBoardUsable() {
			if (_boardNotUsableReasonCount <= 0) {
				_Map.MainMergeCameraController.BoardUsable(true);
			}
			else {
				_Map.MainMergeCameraController.BoardUsable(false);
			}
		}

		/// <summary>
		/// Runs every frame. The timer grows only while the grid is full. Once it passes the
		/// maximum, for example 30 s, the prompt is shown and the timer reset if a tile exists,
		/// there are no chests and no two items share a level, so the prompt comes back about every
		/// 30 s. If those conditions fail, the prompt is hidden on every frame until they hold.
		/// Freeing a cell hides both notifications and resets the timer.
		/// </summary>
		public void NotificationBuyTileCheck()
		{
			if (IsGridFull()) {
				_notificationBuyTileTimer += Time.deltaTime;
				if (_notificationBuyTileTimer > _NotificationBuyTileTimerMax) {
					if (NextTileExists && NoChestsOfAllKinds && NoTwoSameItems) {
						// If this first fires at step 5, the tutorial resumes: fighting pauses,
						// the board is locked, the shop closes and step 6 is saved.
						if (_tutorialStep == 5) {
							GameLogic.CurrentInGameUI.TutorialBuyTile(false);
							GameLogic.CurrentFightManager.TutorialStopFighting();
							BoardNotUsable();
							GameLogic.CurrentInGameUI.TutorialsOn();
							_tutorialDone = false;
							GameLogic.CurrentInGameUI.ForceCloseShop();

							_tutorialStep = 6;
							GameAnalyticsWrapper.Event_TutorialStepDone("TutorialReachedBuyTile", _tutorialStep);
							ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
						}
						GameLogic.CurrentInGameUI.NotificationBuyTile(true);
						_notificationBuyTileTimer = 0f;
					}
					else {
						GameLogic.CurrentInGameUI.NotificationBuyTile(false);
					}
				}
			}
			else {
				GameLogic.CurrentInGameUI.NotificationBuyTile(false);
				GameLogic.CurrentInGameUI.NotificationGridFull(false);
				_notificationBuyTileTimer = 0f;
			}
		}

		/// <summary>
		/// Finishes the buy-tile step by releasing the lock taken when step 6 began, then saves
		/// step 7. The flag chooses between spawning a new enemy and resuming the paused fight.
		/// </summary>
		public void Evt_TutorialBuyTile(bool fromStart) 
		{
			if (fromStart) {
				GameLogic.CurrentFightManager.SpawnEnemy(2f);
			}
			else {
				GameLogic.CurrentFightManager.TutorialResumeFighting();
			}
			BoardUsable();
			GameLogic.CurrentInGameUI.TutorialsOff();
			_tutorialDone = true;

			_tutorialStep = 7;
			GameAnalyticsWrapper.Event_TutorialStepDone("TutorialBoughtTile", _tutorialStep);
			ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
		}

		/// <summary>
		/// Makes the same checks as NextTileAvailable and does nothing when they fail. Analytics
		/// receives TilesBought before GameLogic.BuyTile increments it, and AddExtraCell then grows
		/// the core's grid.
		/// </summary>
		public void TryToBuyTile()
		{
			if (GameLogic.TilesBought < _NextTileCost.Length)
		 	{
		 		if (GameLogic.GoldAmount >= _NextTileCost[GameLogic.TilesBought]) 
		 		{
					GameLogic.PayGold(_NextTileCost[GameLogic.TilesBought]);
					GameAnalyticsWrapper.Event_TileBought(GameLogic.TilesBought);
					AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.BuyTileSound);

					GameLogic.BuyTile();
					_core.AddExtraCell();
					GameLogic.CurrentInGameUI.UpdateTileCost();
					GameLogic.CurrentInGameUI.NotificationBuyTile(false);
					// Buying a tile at step 5 logs both steps and jumps straight to 7, skipping
					// the prompt at step 6.
					if (_tutorialStep == 5) {
						GameAnalyticsWrapper.Event_TutorialStepDone("TutorialReachedBuyTile", _tutorialStep);
						_tutorialStep = 7;
						GameAnalyticsWrapper.Event_TutorialStepDone("TutorialBoughtTile", _tutorialStep);
						ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
					}
		 		}
		 	}
		}

		bool MergableItemsForAdExist()
		{
			return false;
		}

		public bool IsGridFull()
		{
			// Before Start creates the core, reports the grid as full, so purchases stop at the
			// full-board popup and the timed prompt's full-board check passes.
			if (_core == null) return true;
			return _core.IsGridFull();
		}

		void OnBuyMergableItemButtonClick(string itemID)
		{
			// Checked before buying so no gold is spent on an item that would have no cell to land
			// in.
			if (IsGridFull()) {
				MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE,
					"Board is full", "You need to make some free space on the board to buy this Magic Gem.",
					new MergeGenericPopup.ButtonAction[] { new MergeGenericPopup.ButtonAction { name = "OK", hideOnClick = true, action = delegate() {AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);} } });
				return;
			}

			// The gold total from before the purchase is kept so UpdateGold can animate from it to
			// the new amount.
			double moneyBefore = GameLogic.GoldAmount;
			ShoppingResult result = _mergeableItemsShop.BuyItem(itemID, 1);
			if (result == ShoppingResult.success) {
				GameLogic.CurrentInGameUI.UpdateMergableItemsShopEntries();
				// Asks the core for an ORDER drop at the bought item's level; SpawnNewItem then
				// takes that drop from the core.
				_core.RequestNextDrop(MergeCellType.ORDER, _MergeableItems.GetItemLevel(itemID));
				MergeItem newItem;
				Vector2 newitemPosition;
				SpawnNewItem(out newItem, out newitemPosition);
				GameLogic.CurrentInGameUI.UpdateGold(moneyBefore, GameLogic.GoldAmount, true);
				GameAnalyticsWrapper.Event_ShopItemBought(_MergeableItems.GetItemLevel(itemID));

				AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.BuyGemSound);
			}
		}

		void OnTryingToBuyNotAffordableItem(string itemID)
		{
			GameLogic.CurrentInGameUI.PlayNotEnoughMoneyAnim();
		}

		/// <summary>
		/// Staggers each existing tile's sprite change by 0.05 s, going row by row, so the third
		/// tile found starts at 0.1 s; instant is passed on to every tile.
		/// </summary>
		public void UpdateTilesLook(bool instant)
		{
			float time = 0;
			for (int r = 0; r < tiles.GetLength(0); r++)
		 	{
				for (int c = 0; c < tiles.GetLength(1); c++)
		 		{
					if (tiles[r, c] != null) {
						tiles[r, c].tile.StartSpriteChanges(instant, time);
						time += 0.05f;
					}
		 		}
		 	}
		}

		void OnTryingToBuyLockedItem(string itemID)
		{
			MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE,
					"Item is locked", "Items will be gradually unlocked as you merge new Magic Gems on the board.",
					new MergeGenericPopup.ButtonAction[] { new MergeGenericPopup.ButtonAction { name = "OK", hideOnClick = true, action = delegate() {AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);} } });
		}

		/// <summary>
		/// Follows the same drop path as a purchase, with no payment, gold update or full-board
		/// check.
		/// </summary>
		public void SpawnShopItemFromAd(string itemID)
		{
			_core.RequestNextDrop(MergeCellType.ORDER, _MergeableItems.GetItemLevel(itemID));
			MergeItem newItem;
			Vector2 newitemPosition;
			SpawnNewItem(out newItem, out newitemPosition);
		}

		void OnMergableItemForAdClick(string itemID)
		{
		}

		List<string> GetMergableItemsForAd(bool changeOffset=false)
		{
			return new List<string>();
		}

		/// <summary>
		/// For example, a highest level of 5 gives shop level 2; on a low or empty board the result
		/// can be negative.
		/// </summary>
		private int GetMergeableItemsShopLevel()
		{
			int shopRangeDown = 3;
			return (_core.GetGridItemHighestLevel() - shopRangeDown);
		}
		#endregion
		#region Coroutines
		/// <summary>
		/// After the delay, places a level-0 box at (1,1), records it in the core and saves step 0;
		/// the tile at (1,1) must already exist.
		/// </summary>
		IEnumerator FirstBoxSpawn(float delay)
		{
			yield return new WaitForSeconds(delay);
			_tutorialFirstBox = SpawnSpecificItem(1, 1, new MergeCellVO(MergeCellType.BOX, 0), true);
			GameLogic.CurrentInGameUI.TutorialSetFirstBoxPosition(MainMergeCameraController.MainCamera.WorldToScreenPoint(_tutorialFirstBox.transform.position));
			_tutorialStep = 0;
			GameAnalyticsWrapper.Event_TutorialStepDone("FirstBoxSpawn", _tutorialStep);
			ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
			GameLogic.CurrentInGameUI.TutorialFirstBoxSpawn(0.3f);
		}

		/// <summary>
		/// Only at step 0: opens the first box through ItemSelected as if it had been tapped,
		/// spawns the second box at (1,2) and saves step 1.
		/// </summary>
		public void Evt_TutorialTapToOpenChest() {
			if (_tutorialStep == 0) {
				ItemSelected(_tutorialFirstBox);
				_tutorialSecondBox = SpawnSpecificItem(1, 2, new MergeCellVO(MergeCellType.BOX, 0), true);
				GameLogic.CurrentInGameUI.TutorialSetSecondBoxPosition(MainMergeCameraController.MainCamera.WorldToScreenPoint(_tutorialSecondBox.transform.position));
				GameLogic.CurrentInGameUI.TutorialSecondBoxSpawn();
				_tutorialStep = 1;
				GameAnalyticsWrapper.Event_TutorialStepDone("TutorialTapToOpenChest", _tutorialStep);
				ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
			}
		}

		/// <summary>
		/// Only at step 1: opens the second box, saves step 2 and shows the drag hint.
		/// </summary>
		public void Evt_TutorialTapSecondChest() {
			if (_tutorialStep == 1) {
				ItemSelected(_tutorialSecondBox);
				_tutorialStep = 2;
				GameAnalyticsWrapper.Event_TutorialStepDone("TutorialTapSecondChest", _tutorialStep);
				ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
				GameLogic.CurrentInGameUI.TutorialDragToMerge();
			}
		}

		/// <summary>
		/// Selecting the first box on pointer down is what makes Update move it with the pointer.
		/// </summary>
		public void Evt_TutorialDragToMergePointerDown() {
			if (_tutorialStep == 2) {
				ItemSelected(_tutorialFirstBox);
			}
		}

		/// <summary>
		/// Checks up to two raycast hits. Any hit on the MergeItem at row 1, column 2 finishes the
		/// drop through ItemLeftOnPosition, just like a normal drag, saves step 3 and returns true.
		/// Any other release sends the item back through ItemLeftNowhere and returns false.
		/// </summary>
		public bool Evt_TutorialDragToMergePointerUp() {
			if (_tutorialStep == 2) {
				RaycastHit2D[] results = new RaycastHit2D[2];
				results = MainMergeCameraController.RaycastInPos(2, Input.mousePosition);
				foreach(RaycastHit2D hit in results) {
					if (hit.collider != null) {
						MergeItem newSelectedItem = hit.collider.gameObject.GetComponent<MergeItem>();
						if (newSelectedItem.Row == 1 && newSelectedItem.Column == 2) {
							ItemLeftOnPosition(new MergeGridPosition(1, 2));
							_tutorialStep = 3;
							GameAnalyticsWrapper.Event_TutorialStepDone("TutorialDragToMergePointerUp", _tutorialStep);
							ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
							return true;
						}
					}
				}
				ItemLeftNowhere();
			}
			return false;
		}

		/// <summary>
		/// Advances from step 3 to 4 when the advance popup closes; at any other step it does
		/// nothing.
		/// </summary>
		public void Tutorial_MergAdvancedPopupClosed() {
			if (_tutorialStep == 3) {
				_tutorialStep = 4;
				GameAnalyticsWrapper.Event_TutorialStepDone("MergAdvancedPopupClosed", _tutorialStep);
				ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
				GameLogic.CurrentInGameUI.TutorialSpamButtonForChests();
			}
		}
		/// <summary>
		/// Advances from step 4 to 5, which ends the guided tutorial: logs the finish, spawns an
		/// enemy and releases the lock taken in CheckTutorial.
		/// </summary>
		public void Evt_SpamButtonForChests() {
			if (_tutorialStep == 4) {
				_tutorialStep = 5;
				GameAnalyticsWrapper.Event_TutorialStepDone("SpamButtonForChests", _tutorialStep);
				ObscuredPrefs.SetInt(PREFSNAME_TUTORIAL_STEP, _tutorialStep);
				_tutorialDone = true;
				GameAnalyticsWrapper.Event_TutorialFinished();
				GameLogic.CurrentFightManager.SpawnEnemy(0.01f);
				BoardUsable();
				GameLogic.CurrentInGameUI.TutorialsOff();
			}
		}

		#endregion
		#region Event Listeners

		/// <summary>
		/// Counts only ITEM cells, so chests add nothing to the total.
		/// </summary>
		private double DamageSumOfAllItems() {
			double damageSum = 0;
			foreach(KeyValuePair<MergeGridPosition, MergeItem> entry in items) {
				if (entry.Value.MyMergeCellType == MergeCellType.ITEM) {
					damageSum += entry.Value.MyScriptable.Damage;
				}
			}
			return damageSum;
		}

		/// <summary>
		/// Called by the core when it adds a cell; the new tile is created with false, whereas
		/// InitializeGrid passes true, and it starts with no item.
		/// </summary>
		void OnNewCellAdded(MergeGridPosition cellMergeGridPosition)
		{
			MergeTile newTile = _Map.AddNewTile(cellMergeGridPosition.row, cellMergeGridPosition.column, false);
			tiles[cellMergeGridPosition.row, cellMergeGridPosition.column] = new MergeGameTile(cellMergeGridPosition, newTile, null);
		}

		void OnNewItemLevelUnlocked(MergeGridPosition atCell, int unlockedLevel)
		{
			// Recomputes the shop level from the new highest grid level before the popup shows the
			// unlocked item.
			_mergeableItemsShop.CurrShopLevel = GetMergeableItemsShopLevel();
			MergePopupManager.Instance.ShowAdvance(_MergeableItems.MergeableItems[unlockedLevel]);
			GameLogic.CurrentInGameUI.CheckItemForAd();
			if (EventNewLevelUnlocked != null) {
				EventNewLevelUnlocked(unlockedLevel);
			}

			GetMergableItemsForAd();
		}

		/// <summary>
		/// An ITEM becomes the selected item, and the tiles it could merge with are highlighted.
		/// Any other type is a chest: it is evolved and the core activates it. When activation
		/// succeeds, the core writes the chest's type into res, which picks the popup and the
		/// sound.
		/// </summary>
		public void ItemSelected(MergeItem item)
		{
			if (item.MyMergeCellType == MergeCellType.ITEM) {
				_currentlySelectedItem = item;
				_currentlySelectedItem.OnItemClicked();

				// Throws if the item was never registered.
				MergeGridPosition sourceMergeGridPosition = itemsPosition[item];
				MergeCellVO selected = _core.GetMergeCellVOAt(sourceMergeGridPosition.row, sourceMergeGridPosition.column);
				ShowTileAccesibility(ref sourceMergeGridPosition, ref selected);
			}
			else {
				MergeGridPosition sourceMergeGridPosition = itemsPosition[item];
				item.Evolve();
				MergeCellType res = MergeCellType.NONE;
				if (_core.ActivateItemAt(sourceMergeGridPosition.row, sourceMergeGridPosition.column, ref res) == true) {
					GameLogic.CurrentInGameUI.DamageUp(item.MyScriptable.Damage, item.transform.position);
					switch(res) {
						case MergeCellType.GIFT: {
							GameLogic.CurrentInGameUI.ItemShopGiftCheckUpgradeChestPopup(item);
							AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ShopGiftOpenSound);
							break;
						}
						case MergeCellType.ORDER: {
							GameLogic.CurrentInGameUI.ItemBoughtCheckUpgradeChestPopup(item);
							AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ChestOpenSound);
							break;
						}
						case MergeCellType.BONUS: {
							GameLogic.CurrentInGameUI.ItemBonusDropCheckUpgradeChestPopup(item);
							AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ShopGiftOpenSound);
							break;
						}
						default: {
							AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ChestOpenSound);
							break;
						}
					}
				}
			}
		}

		public void PutItemDown() {
			_Map.MainMergeCameraController.PutItemDown();
		}

		/// <summary>
		/// Cancels a drag: snaps the held item back to its cell without animation, if the item is
		/// still registered, and clears all highlights.
		/// </summary>
		public void Deactivated()
		{
			if (_currentlySelectedItem != null) {
				if (itemsPosition.ContainsKey(_currentlySelectedItem)) {
					Vector2 itempos = _Map.GetMapPosition(itemsPosition[_currentlySelectedItem]);
					_currentlySelectedItem.MoveImmediately(itempos);
				}
				_currentlySelectedItem.OnItemReleased();
				_currentlySelectedItem = null;
			}
			MakeEverythingNeutral();
		}

		void OnApplicationPause(bool paused)
		{
			// ItemLeftOnPosition ignores drops while this flag is set.
			_paused = paused;
		}

		/// <summary>
		/// Copies the values first so the action can add or remove entries without breaking the
		/// enumeration.
		/// </summary>
		void ForEachItem(System.Action<MergeItem> action)
		{
			MergeItem[] temp = new MergeItem[items.Values.Count];
			items.Values.CopyTo(temp, 0);
			for (int i = 0; i < temp.Length; ++i)
			{
				action(temp[i]);
			}
		}
		#endregion
		#region Delegates
		#endregion
		#region Debug Methods
		/// <summary>
		/// Builds tiles and visible items from the cells the core already holds. Items are spawned
		/// with shallRegister false, because the core has them already.
		/// </summary>
		void InitializeGrid()
		{
			int rows = _core.NumRows;
			int columns = _core.NumColumns;
			// Fixed at 10×10, so any row or column the core reports must be below 10.
			tiles = new MergeGameTile[10, 10];
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					MergeCellVO cell = _core.GetMergeCellVOAt(r, c);
					// Cells of type NONE get no tile. ITEM and the types ordered after it in the
					// enum are spawned here.
					if (cell.type != MergeCellType.NONE) {
						MergeTile newTile = _Map.AddNewTile(r, c, true);
						tiles[r, c] = new MergeGameTile(new MergeGridPosition(r, c), newTile, null);
					}
					if (cell.type >= MergeCellType.ITEM) {
						SpawnSpecificItem(r, c, cell, false);
					}
				}
			}
		}

		/// <summary>
		/// The core chooses both the cell and what drops there; SpawnNewItem treats a row or column
		/// of -1 as no drop.
		/// </summary>
		MergeGridPosition RequestNewItem(out MergeCellVO item)
		{
			return _core.GetItemDrop(out item);
		}

		public void SpawnNewItem()
		{
			MergeItem newItem = null;
			Vector2 newitemPosition = new Vector2();
 			SpawnNewItem(out newItem, out newitemPosition);
		}

		/// <summary>
		/// Picks a prefab by cell type, using the item prefab for any type not listed, then
		/// registers the item in both maps and writes the cell to the core. When there is no drop,
		/// the outputs stay null and zero.
		/// </summary>
		void SpawnNewItem(out MergeItem newCreatedItem, out Vector2 newItemPosition)
		{
			newItemPosition = new Vector2();
			newCreatedItem = null;
			MergeCellVO newCell;
			MergeGridPosition cellMGP = RequestNewItem(out newCell);
			if (cellMGP.row != -1 && cellMGP.column != -1) {
				Vector2 newPosition = _Map.GetMapPosition(cellMGP);
				GameObject item;
				switch(newCell.type) {
					case MergeCellType.BOX: {
						item = Instantiate(_BoxPrefab.gameObject, _PlaceToSpawn, true);
						break;
					}
					case MergeCellType.BONUS: {
						item = Instantiate(_BonusPrefab.gameObject, _PlaceToSpawn, true);
						break;
					}
					case MergeCellType.GIFT: {
						item = Instantiate(_GiftPrefab.gameObject, _PlaceToSpawn, true);
						break;
					}
					case MergeCellType.ORDER: {
						item = Instantiate(_OrderPrefab.gameObject, _PlaceToSpawn, true);
						break;
					}
					case MergeCellType.ITEM: {
						item = Instantiate(_ItemPrefab.gameObject, _PlaceToSpawn, true);
						break;
					}
					default: {
						item = Instantiate(_ItemPrefab.gameObject, _PlaceToSpawn, true);
						break; }
				}
				item.transform.position = newPosition;
				bool isItem = newCell.type == MergeCellType.ITEM;
				MergeItem mergeItem = item.GetComponent<MergeItem>();
				mergeItem.SetItem(newCell.itemLevel, newCell.type, cellMGP.row, cellMGP.column);
				// The random number only labels the object in the scene hierarchy.
				item.name  = string.Format("[{0}:{1}] Computer L {2}", cellMGP.row, cellMGP.column, UnityEngine.Random.Range(0, 50));
				RegisterNewItem(mergeItem, cellMGP);
				_core.SetItemInCell(cellMGP.row, cellMGP.column, newCell);
				newItemPosition = newPosition;
				newCreatedItem = mergeItem;
			}
		}

		/// <summary>
		/// The new item flies from the loot position to its cell over _LootBoxFlyingDuration; on a
		/// full board nothing is spawned.
		/// </summary>
		public void SpawnNewItemFromLoot(Vector3 lootStartPos)
		{
			MergeItem newCreatedItem = null;
			Vector2 newItemPosition = Vector2.zero;
			SpawnNewItem(out newCreatedItem, out newItemPosition);
			if (newCreatedItem != null) {
				newCreatedItem.SetLootFromMonster(lootStartPos, newItemPosition, _LootBoxFlyingDuration);
			}
		}

		public void ShopTimedGift(int itemLevel)
		{
			_core.RequestNextDrop(MergeCellType.GIFT, itemLevel);
			MergeItem newItem;
			Vector2 newitemPosition;
			SpawnNewItem(out newItem, out newitemPosition);
			// Logged even when SpawnNewItem found no free cell and created nothing.
			GameAnalyticsWrapper.Event_ShopTimedGiftClaimed(itemLevel);
		}

		/// <summary>
		/// Places a cell at an exact position instead of taking the core's drop choice. The tile at
		/// that position must exist and the position must be unregistered, otherwise the tiles
		/// lookup or Dictionary.Add throws.
		/// </summary>
		public MergeItem SpawnSpecificItem(int row, int col, MergeCellVO cell, bool shallRegister=true)
		{
			Vector2 newPosition = _Map.GetMapPosition(new MergeGridPosition(row, col));
			GameObject item;
			switch(cell.type) {
				case MergeCellType.ITEM: {
					item = Instantiate(_ItemPrefab.gameObject, _PlaceToSpawn, true);
					break; }
				case MergeCellType.BOX: {
					item = Instantiate(_BoxPrefab.gameObject, _PlaceToSpawn, true);
					break; }
				case MergeCellType.BONUS: {
					item = Instantiate(_BonusPrefab.gameObject, _PlaceToSpawn, true);
					break; }
				case MergeCellType.GIFT: {
					item = Instantiate(_GiftPrefab.gameObject, _PlaceToSpawn, true);
					break; }
				case MergeCellType.ORDER: {
					item = Instantiate(_OrderPrefab.gameObject, _PlaceToSpawn, true);
					break; }
				default: {
					item = null;
					break; }
			}
			item.name  = string.Format("[{0}:{1}] Computer L {2}", row, col, cell.itemLevel);
			item.transform.position = newPosition;
			MergeItem mergeItem = item.GetComponent<MergeItem>();
			mergeItem.SetItem(cell.itemLevel, cell.type, row, col);
			RegisterNewItem(mergeItem, new MergeGridPosition(row, col));
			tiles[row, col].item = mergeItem;
			if (shallRegister)
				_core.SetItemInCell(row, col, cell);
			return mergeItem;
		}

		/// <summary>
		/// Turns each other ITEM tile with the selected level to good and sets every remaining
		/// tile, including the selected one's own, to neutral. The ref arguments are only read.
		/// </summary>
		void ShowTileAccesibility(ref MergeGridPosition position, ref MergeCellVO selected)
		{
			for (int r = 0; r < _core.NumRows; ++r)
			{
				for (int c = 0; c < _core.NumColumns; ++c)
				{
					if (tiles[r, c] == null)
						continue;
					bool same = (r == position.row && c == position.column);
					if (same) { 
						tiles[r, c].tile.SetNeutral();
					}
					else {
						MergeCellVO cell = _core.GetMergeCellVOAt(r, c);
						bool canMerge = cell.type == MergeCellType.ITEM && cell.itemLevel == selected.itemLevel;
						if (canMerge) {
							tiles[r, c].tile.SetGood();
						} else {
							tiles[r, c].tile.SetNeutral();
						}
					}
				}
			}
		}

		void RegisterNewItem(MergeItem item, MergeGridPosition position)
		{
			items.Add(position, item);
			itemsPosition.Add(item, position);
		}

		void UnregisterItem(MergeItem item, MergeGridPosition position)
		{
			items.Remove(position);
			itemsPosition.Remove(item);
		}

		/// <summary>
		/// Looks up the position in itemsPosition, so the item must still be registered.
		/// </summary>
		void UnregisterItem(MergeItem item)
		{
			MergeGridPosition position = itemsPosition[item];
			items.Remove(position);
			itemsPosition.Remove(item);
		}

		/// <summary>
		/// Handles a drop, but only while an item is held and the app is not paused. Same-level
		/// ITEMs merge. Otherwise the core's MoveItem decides: the item moves or swaps, or it goes
		/// back if the core refuses. Dropping on its own cell just releases it.
		/// </summary>
		public void ItemLeftOnPosition(MergeGridPosition position)
		{
			if (_currentlySelectedItem && !_paused) {
				int destRow = position.row;
				int destCol = position.column;
				MergeGridPosition srcPosition = new MergeGridPosition();
				// сделал таким, так как в некоторых случаях itemsPosition пустой и соответственно вылетает ошибка
				if (itemsPosition != null) {
					if (itemsPosition.ContainsKey(_currentlySelectedItem))
						srcPosition = itemsPosition[_currentlySelectedItem];
					else 
						return;
				}  else
					return;

				MergeItem destItem = items.ContainsKey(position) ? items[position] : null;
				MergeCellVO destCell	= _core.GetMergeCellVOAt(destRow, destCol);
				MergeCellVO srcCell = _core.GetMergeCellVOAt(srcPosition.row, srcPosition.column);
				if (position != srcPosition) {
					bool canMerge = srcCell.type == MergeCellType.ITEM && destCell.type == MergeCellType.ITEM && srcCell.itemLevel == destCell.itemLevel;
					if (canMerge) {
						MergeCells(srcPosition, position, _currentlySelectedItem, destItem);
					} else {
						MergeGridPosition prevPosition = itemsPosition[_currentlySelectedItem];
						if (_core.MoveItem(itemsPosition[_currentlySelectedItem], position)) {
							// Both items are unregistered before either is registered again,
							// because Add on a position still in use would throw.
							if (destItem != null) {
								MergeGridPosition oldPosition = position;
								MergeItem oldItem = _currentlySelectedItem;
								MergeItem otherItem = destItem;
								UnregisterItem(oldItem, prevPosition);
								UnregisterItem(otherItem, oldPosition);
								RegisterNewItem(oldItem, oldPosition);
								RegisterNewItem(otherItem, prevPosition);
								oldItem.MoveTo(_Map.GetMapPosition(oldPosition), position.row, position.column, MergeItem.AnimationSpeed.NORMAL);
								otherItem.MoveTo(_Map.GetMapPosition(prevPosition), srcPosition.row, srcPosition.column, MergeItem.AnimationSpeed.NORMAL);
								oldItem.OnItemReleased();
							} else {
								_currentlySelectedItem.MoveTo(_Map.GetMapPosition(position), position.row, position.column, MergeItem.AnimationSpeed.NORMAL);
								_currentlySelectedItem.OnItemReleased();
								UnregisterItem(_currentlySelectedItem);
								RegisterNewItem(_currentlySelectedItem, new MergeGridPosition(position.row, position.column));
							}
						} else {
							// The core refused the move, so the item animates back and is
							// registered again at the same position.
							_currentlySelectedItem.MoveTo(_Map.GetMapPosition(prevPosition), MergeItem.AnimationSpeed.NORMAL);
							_currentlySelectedItem.OnItemReleased();
							UnregisterItem(_currentlySelectedItem);
							RegisterNewItem(_currentlySelectedItem, new MergeGridPosition(prevPosition.row, prevPosition.column));
						}
					}
				} else {
					_currentlySelectedItem.MoveTo(_Map.GetMapPosition(position), MergeItem.AnimationSpeed.NORMAL);
					items[position].OnItemReleased();
				}
				MakeEverythingNeutral();
			}
		}

		private void MergeCells(MergeGridPosition currCell, MergeGridPosition destCell, MergeItem currentlySelectedItem, MergeItem destItem)
		{
			// Summed before the merge so the shown gain is net. For example, two 10-damage items
			// merging into a 25-damage item show +15.
			double damageBefore = currentlySelectedItem.MyScriptable.Damage + destItem.MyScriptable.Damage;
			MergeCellVO mergedResult;
			switch (_core.MergeCells(currCell, destCell, out mergedResult))
			{
				case MergeResult.SUCCESS:
					if (EventItemsMerged != null)
					{
						EventItemsMerged(mergedResult.itemLevel);
					}
					currentlySelectedItem.MoveImmediately(_Map.GetMapPosition(destCell));
					destItem.Evolve();

					// The combo continues when the dragged item is the one that received the last
					// merge. With four merge sounds, a chain plays sounds 0, 1, 2, 3, 3.
					if (currentlySelectedItem == _lastMergedItem) {
						_comboMergeCount++;
						if (_comboMergeCount >= ProgressInfo.WorldInfo.MergeSounds.Length)
							_comboMergeCount = ProgressInfo.WorldInfo.MergeSounds.Length - 1;
						AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.MergeSounds[_comboMergeCount]);
					}
					else {
						_comboMergeCount = 0;
						AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.MergeSounds[_comboMergeCount]);
					}
					_lastMergedItem = destItem;

					// Disabled first because Destroy takes effect at the end of the frame, then
					// removed from both maps.
					currentlySelectedItem.Disable();
					Destroy(currentlySelectedItem.gameObject);
					UnregisterItem(currentlySelectedItem);
					GameLogic.CurrentInGameUI.DamageUp(destItem.MyScriptable.Damage - damageBefore, destItem.transform.position);
					if (GameLogic.CurrentInGameUI.CheckShopButtonAvailability()) {
						GameLogic.CurrentInGameUI.NotificationShopButton(true);
					}
					GameLogic.AddExperience(destItem.MyScriptable.RollForExperienceFromMerging(), true, (destItem.transform.position));
					break;
				case MergeResult.TYPES_DONT_MERGE: break;
				case MergeResult.LEVELS_DONT_MATCH: break;
				// The top level cannot merge any further: the win popup shows, listeners are told,
				// and the dragged item returns to its cell.
				case MergeResult.NO_HIGHER_LEVEL: 
					MergePopupManager.Instance.ShowWinPopup(); 
					if (EventGameWon != null)
					{
						EventGameWon();
					}
					ItemLeftNowhere();
					break;
			}
		}

		/// <summary>
		/// Animates the held item back to its registered cell and clears the selection; the item
		/// must be registered.
		/// </summary>
		public void ItemLeftNowhere()
		{
			if (_currentlySelectedItem != null) {
				Vector2 itempos = _Map.GetMapPosition(itemsPosition[_currentlySelectedItem]);
				_currentlySelectedItem.MoveTo(itempos, MergeItem.AnimationSpeed.NORMAL);
				_currentlySelectedItem.OnItemReleased();
				_currentlySelectedItem = null;
			}
			MakeEverythingNeutral();
		}

		/// <summary>
		/// Scans the whole 10×10 array and skips empty slots and slots with no tile.
		/// </summary>
		public void MakeEverythingNeutral()
		{
			for (int r = 0; r < tiles.GetLength(0); r++)
		 	{
				for (int c = 0; c < tiles.GetLength(1); c++)
		 		{
		 			if (tiles[r, c] != null) {
						MergeTile t = tiles[r, c].tile;
						if (t != null) {
							t.SetNeutral();
						}
		 			}
		 		}
		 	}
		}

		/// <summary>
		/// Linear search; returns null when there are no tiles, and on a tie the first tile in
		/// row-major order wins.
		/// </summary>
		public MergeTile GetClosestTile(Vector3 position)
		{
			MergeTile result = null;
			float closestDist = float.PositiveInfinity;
			for (int r = 0; r < tiles.GetLength(0); r++)
		 	{
				for (int c = 0; c < tiles.GetLength(1); c++)
		 		{
		 			if (tiles[r, c] != null) {
						float dist = Vector3.Distance(position, tiles[r, c].tile.transform.position);
						if (dist < closestDist) {
							result = tiles[r, c].tile;
							closestDist = dist;
						}
		 			}
		 		}
		 	}
			return result;
		}

		public MergeItemScriptable GetInsideScriptable(int level)
		{
			// Reads through GameLogic.CurrentMergeManager rather than this instance.
			return GameLogic.CurrentMergeManager._MergeableItems.MergeableItems[level];
		}

		/// <summary>
		/// Box, bonus, gift and order share one scriptable each whatever their level; every other
		/// type is looked up by level.
		/// </summary>
		public MergeItemScriptable GetMyScriptable(MergeCellType cellType, int level) 
		{
			switch(cellType) {
				case MergeCellType.BOX: {
					return GameLogic.CurrentMergeManager._MergeableItems.BoxData;
				}
				case MergeCellType.BONUS: {
					return GameLogic.CurrentMergeManager._MergeableItems.BonusData;
				}
				case MergeCellType.GIFT: {
					return GameLogic.CurrentMergeManager._MergeableItems.GiftData;
				}
				case MergeCellType.ORDER: {
					return GameLogic.CurrentMergeManager._MergeableItems.OrderData;
				}
				default: {
					return GameLogic.CurrentMergeManager._MergeableItems.MergeableItems[level];
				}
			}
		}

		/// <summary>
		/// Ascends the core and then the shop, passing the shop the item container.
		/// </summary>
		public void AscendUp()
		{
			_core.AscendUp();
			_mergeableItemsShop.AscendUp(_MergeableItems);
		}

		#endregion
		#region ICoroutable
		Coroutine ICoroutable.StartCoroutine(IEnumerator	routine)       { return base.StartCoroutine(routine);       }
		void ICoroutable.StopCoroutine(Coroutine	routine)               { base.StopCoroutine(routine);               }
		void ICoroutable.StopAllCoroutines()                            { base.StopAllCoroutines();                  }
		#endregion
	}
}

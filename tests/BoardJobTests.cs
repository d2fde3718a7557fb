/*
 * Plays the merge board through the GameTest driver. Some tests play the tutorial after Boot,
 * while others write a saved game into ObscuredPrefs before booting. Each test then issues
 * scripted presses, taps, drags, key presses and waits, and checks cells, HUD and shop texts,
 * saved prefs and the Errors list. Cell, Cells and Chests read the grid model by (row, col), while
 * view checks go through Engine.FindAll. Where no public member exposes a value, private fields of
 * MergeManager, FightManager, MergeItem and Animator are read or set by reflection. Waiting loops
 * are bounded and followed by an assertion, so a game that never reaches the state fails rather
 * than hangs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using Merge;
using UnityEngine;
using Xunit;

namespace MergeFight.Tests {
    public class BoardJobTests : GameTest {
        /// <summary>
        /// Instance non-public flags, used for the reflection reads and writes of private fields
        /// below.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Cell codes for SavedGame: Empty is an empty cell, and Garnet and Top are gem levels 5
        /// and 11. Order is added to a level to save an order chest, so Order + Garnet is an order
        /// chest of level 5.
        /// </summary>
        const int Empty = -1, Garnet = 5, Top = 11, Order = 4000000;

        [Fact]
        public void FreeChestsOpenIntoGemsAndEqualGemsMergeUpToANewGemThatTheHeroWields() {
            Boot();
            PlayTutorial();
            // Presses FightButton up to 10 times, a quarter second apart, until a chest lies on
            // the board.
            for (int taps = 0; taps < 10 && Chests().Count == 0; taps++) {
                Do("press FightButton", "wait 0.25");
            }
            Assert.NotEmpty(Chests());
            var first = Open(Chests()[0]);
            // A free chest plays the box unlock particle, not the bonus one.
            var unlockParticles = Engine.FindAll<ParticleSystem>().Select(p => p.name).Where(n => n.EndsWith("UnlockParticle(Clone)")).ToList();
            Assert.Contains("BoxUnlockParticle(Clone)", unlockParticles);
            Assert.DoesNotContain("BonusUnlockParticle(Clone)", unlockParticles);
            // Ten more seconds for a second chest to drop.
            Do("wait 10");
            Assert.NotEmpty(Chests());
            var second = Open(Chests()[0]);
            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, 0), Cell(first));
            // Experience is read before the merge so that the merge's gain can be checked.
            double experience = GameLogic.PlayerExperience;

            // Two level-0 gems merge into one level-1 gem on the target cell, and the source cell
            // loses its gem. The merge plays the first clip of the first merge sound and shows "+
            // 2" damage.
            Drag(second, first);

            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, 1), Cell(first));
            Assert.NotEqual(MergeCellType.ITEM, Cell(second).type);
            Assert.Contains(Engine.FindAll<AudioSource>(), s => s.isPlaying && s.clip == ProgressInfo.WorldInfo.MergeSounds[0].Clips[0]);
            Assert.Contains(Engine.FindAll<UnityEngine.UI.Text>(), t => t.name == "DamageUpAmount" && t.gameObject.activeInHierarchy && t.text == "+ 2");
            Assert.True(GameLogic.PlayerExperience > experience);

            // The first cell now holds level 1. Merging it into (1, 2) gives level 2, Topaz, so
            // (1, 2) must hold a level-1 gem after the tutorial.
            Drag(first, (1, 2));

            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, 2), Cell(1, 2));
            Assert.Equal("Topaz", Text("AdvanceGemName"));
            Do("press AdvanceCloseButton", "wait 6");
            ClosePopups();
            // Exactly one weapon appearance may be active, and it must show Weapon2 for the new
            // gem.
            Assert.Equal(new[] { "Weapon2" }, Engine.FindAll<ProtagonistWeaponAppearance>().Where(w => w.gameObject.activeInHierarchy)
                .Select(w => w.GetComponent<SpriteRenderer>().sprite.name));
            // Math.Round rounds halves to even, so 7.5 shows as 8 but 6.5 would show as 6.
            Assert.Equal(System.Math.Round(GameLogic.CurrentMergeManager.CurrentWeaponDamage).ToString(), Text("DamageText"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void DraggingAGemOntoAnEmptyCellMovesItAndOntoAnotherGemSwapsThem() {
            Boot();
            PlayTutorial();
            // Ten seconds for a chest to drop; it opens into a level-0 gem.
            Do("wait 10");
            var gem = Open(Chests()[0]);
            // The first empty cell in row order, row 0 first.
            var empty = Cells().First(c => Cell(c).type == MergeCellType.EMPTY);

            // Dropped onto an empty cell, the gem moves, and its old cell is left without a gem.
            Drag(gem, empty);

            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, 0), Cell(empty));
            Assert.NotEqual(MergeCellType.ITEM, Cell(gem).type);

            // The level-0 gem dragged onto the level-1 gem at (1, 2) swaps places with it instead
            // of merging, since their levels differ.
            Drag(empty, (1, 2));

            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, 0), Cell(1, 2));
            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, 1), Cell(empty));
            // One second for the item views to follow the model. Each moved gem's active view must
            // then match its new row, column and level.
            Do("wait 1");
            var views = Engine.FindAll<MergeItem>().Where(i => i.gameObject.activeInHierarchy).ToList();
            Assert.Contains(views, i => i.Row == 1 && i.Column == 2 && i.Level == 0);
            Assert.Contains(views, i => i.Row == empty.row && i.Column == empty.col && i.Level == 1);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnEmptyBoardGivesNoDamageWhenTheHighestGemSetsIt() {
            Boot(1);
            // Switching the private flag off makes the highest gem, not the sum of all gems, set
            // the damage. With no gem on the board, that damage is 0.
            typeof(Fight.FightManager).GetField("_DamageIsSumOfAllItems", Private).SetValue(GameLogic.CurrentFightManager, false);

            Assert.Equal(0, GameLogic.CurrentMergeManager.CurrentWeaponDamage);
        }

        [Fact]
        public void AChestFlyingFromTheFightForTwoSecondsLandsOnItsCell() {
            // Only (1, 2) holds a gem, so the chest from the loot has free cells to land on.
            SavedGame(0, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            // The flight is set to 2 seconds and 2.5 seconds are waited, leaving half a second to
            // spare.
            typeof(MergeManager).GetField("_LootBoxFlyingDuration", Private).SetValue(GameLogic.CurrentMergeManager, 2f);

            GameLogic.CurrentMergeManager.SpawnNewItemFromLoot(new Vector3(5, 8, 0));
            Do("wait 2.5");

            var chest = Engine.FindAll<MergeItem>().Single(i => i.gameObject.activeInHierarchy && i.MyMergeCellType == MergeCellType.BOX);
            // The landed chest must sit within 0.001 of the private grid position it flew toward.
            Assert.True(Vector2.Distance((Vector2)typeof(MergeItem).GetField("_targetGridPos", Private).GetValue(chest), chest.transform.position) < 0.001f);
        }

        [Fact]
        public void AGemMovedToWhereItStandsCallsBackWhenTheMoveEnds() {
            SavedGame(0, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            var gem = Find<MergeItem>();
            int reached = 0;

            // A move to the spot where the gem already stands must still end and call back exactly
            // once: not never, and not on every frame.
            gem.MoveTo(gem.transform.position, MergeItem.AnimationSpeed.NORMAL, () => reached++);
            Do("wait 0.1");

            Assert.Equal(1, reached);
        }

        [Fact]
        public void MergingTwoTopLevelGemsOpensTheWinPopup() {
            // Two level-11 gems sit at (1, 1) and (1, 2). Dragging one onto the other is refused
            // because 11 is the top level, and the win popup opens instead while both gems stay.
            SavedGame(0, Empty, Empty, Empty, Empty, Top, Top);
            Boot();

            Do("drag 1 1 1 2");

            Assert.True(IsActive("WinPopup"));
            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, Top), Cell(1, 1));
            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, Top), Cell(1, 2));
            Do("press WinButton");
            Assert.False(IsActive("WinPopup"));
            // The game logs the refused merge as an error on its way to the popup.
            Assert.Equal(new[] { "Cant merge this items as they already are on highest possible level. Congratulations" }, Errors);
        }

        [Fact]
        public void AFullBoardShowsItsNotification() {
            Boot();
            PlayTutorial();
            // Up to 12 waits of ten seconds, two minutes in all, for the board to fill until no
            // cell is free.
            for (int i = 0; i < 12 && !IsActive("NotificationGridFull"); i++) {
                Do("wait 10");
            }

            Assert.True(IsActive("NotificationGridFull"));
            Assert.True(GameLogic.CurrentMergeManager.IsGridFull());
            Assert.Empty(Errors);
        }

        [Fact]
        public void BuyingATilePaysItsCostAddsACellAndShowsTheNextCostButNotWithoutTheGold() {
            Boot();
            PlayTutorial();
            // With gold below the first cost of 50, the first press buys nothing, and the board
            // keeps its 6 cells.
            Assert.True(GameLogic.GoldAmount < 50);
            Do("press BuyTileButton");
            Assert.Equal(6, Cells().Count);
            Assert.Equal("50", Text("BuyTileUnavailableText"));

            // Waits in 0.1-second steps, up to a minute, until the tile is affordable and no
            // dropped coin is still active. Without the coin check, a coin collected after the
            // gold is read would break the gold - 50 check.
            for (int i = 0; i < 600 && !(IsActive("BuyTileAvailable") && !Engine.FindAll<Fight.FightDroppedCoin>().Any(c => c.gameObject.activeInHierarchy)); i++) {
                Do("wait 0.1");
            }
            double gold = GameLogic.GoldAmount;
            Do("press BuyTileButton");

            // Paying 50 turns gold g into g - 50, the board grows from 6 to 7 cells with (2, 1) as
            // the new one, the next cost reads 150, and the saved count of bought tiles is 1.
            Assert.Equal(gold - 50, GameLogic.GoldAmount);
            Assert.Equal(7, Cells().Count);
            Assert.NotEqual(MergeCellType.NONE, Cell(2, 1).type);
            // Whichever of the two price texts is active must read 150.
            Assert.Equal("150", Text("BuyTileUnavailableText") ?? Text("BuyTileAvailableText"));
            Assert.Equal(1, ObscuredPrefs.GetInt(GameLogic.PREFSNAME_TILES_BOUGHT));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheLastTileShowsMaxAndBuysNothingMore() {
            // 10100 gold pays for exactly the six tiles on sale. The seventh press finds none
            // left, shows MAX, and leaves gold at 0 with 12 cells.
            SavedGame(10100);
            Boot();
            for (int i = 0; i < 7; i++) {
                Do("press BuyTileButton");
            }

            Assert.Equal("MAX", Text("BuyTileUnavailableText"));
            Assert.Equal(0, GameLogic.GoldAmount);
            Assert.Equal(12, Cells().Count);
            Assert.Equal(6, GameLogic.TilesBought);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFullBoardOfUnequalGemsHintsToBuyATile() {
            // Levels 0 to 5 fill all six cells, so no two gems are equal and nothing can merge.
            SavedGame(0, 0, 1, 2, 3, 4, Garnet);
            Boot();
            // No hint may show in the first 25 seconds; after that, up to a minute more is allowed
            // for it to appear.
            Do("wait 25");
            Assert.False(IsActive("NotificationBuyTile"));
            for (int i = 0; i < 60 && !IsActive("NotificationBuyTile"); i++) {
                Do("wait 1");
            }

            Assert.True(IsActive("NotificationBuyTile"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheShopLocksTheBoardSellsAGemAsAnOrderChestAtARisingPriceAndRefusesALockedOne() {
            SavedGame(100, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            Do("press ShopButton");
            // The open shop counts as a reason the board is unusable.
            Assert.True(GameLogic.CurrentInGameUI.IsShopOpen);
            Assert.False(BoardUsable());
            Assert.Equal("30", EntryPrice("Amethyst"));

            // Worked numbers: Amethyst costs 30, so gold 100 becomes 70. An order chest of level 1
            // appears, and the next Amethyst costs 65.
            Do("press BuyGemButton");

            Assert.Equal(70, GameLogic.GoldAmount);
            Assert.Equal(new[] { new MergeCellVO(MergeCellType.ORDER, 1) }, Chests(MergeCellType.ORDER).Select(Cell));
            Assert.Equal("65", EntryPrice("Amethyst"));
            // The gem this press targets is locked, and its popup must be dismissed before the
            // shop closes.
            Do("press BuyGemButton 2");
            Assert.Equal("Item is locked", Text("PopupTitle"));
            Do("press OK", "press CloseShopButton");
            Assert.False(GameLogic.CurrentInGameUI.IsShopOpen);
            Assert.True(BoardUsable());
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnUnaffordableGemPlaysTheNotEnoughMoneyAnimationAndBuysNothing() {
            SavedGame(0, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            Do("press ShopButton");
            // With no gold, the shop already marks the gems unaffordable when it opens.
            Assert.True(IsActive("NotEnoughMoney"));

            Do("press BuyGemButton");

            // Both gold counters, the HUD one and the shop one, get the NotEnoughMoney trigger.
            Assert.True(Triggered("GoldCounter", "NotEnoughMoney"));
            Assert.True(Triggered("ShopGoldCounter", "NotEnoughMoney"));
            Assert.Equal(0, GameLogic.GoldAmount);
            Assert.Empty(Chests(MergeCellType.ORDER));
            Assert.Equal("30", EntryPrice("Amethyst"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFullBoardRefusesTheShopGemTheFreeGemAndTheGift() {
            SavedGame(100, 0, 1, 2, 3, 4, Garnet);
            Boot(1);
            Do("press ShopButton");

            // Each of the three ways to get a gem is refused with the same popup, which is closed
            // before the next press.
            foreach (var button in new[] { "BuyGemButton", "AdvertButton", "ClaimGiftButton" }) {
                Do("press " + button);
                Assert.Equal("Board is full", Text("PopupTitle"));
                Do("press OK");
            }

            // Nothing was spent and nothing moved on: the gold, the price, the gift button and the
            // ad's saved target level 2 all stay as they were.
            Assert.Equal(100, GameLogic.GoldAmount);
            Assert.Equal("30", EntryPrice("Amethyst"));
            Assert.True(IsActive("ClaimGiftButton"));
            Assert.Equal(2, ObscuredPrefs.GetInt(MergeableItemsShopController.PREFSNAME_BUYITEMFORADTARGET));
            Assert.Empty(Errors);
        }

        [Fact]
        public void WatchingTheShopAdDropsTheTargetGemStartsTheCooldownAndRaisesTheTarget() {
            SavedGame(0, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            Do("press ShopButton");
            // Watching the ad drops an order chest of level 2 (Topaz), raises the saved target to
            // 3, and moves the offer to Citrine.
            Assert.Equal("Topaz", AdvertEntry());

            Do("press AdvertButton", "wait 1");

            Assert.Equal(new[] { new MergeCellVO(MergeCellType.ORDER, 2) }, Chests(MergeCellType.ORDER).Select(Cell));
            int cooldown = ObscuredPrefs.GetInt(MergeableItemsShopController.PREFSNAME_BUYITEMFORADTIMER);
            // The cooldown is saved in whole seconds counting down from about 60; the range allows
            // for the frames that already passed.
            Assert.InRange(cooldown, 57, 60);
            Assert.Equal(3, ObscuredPrefs.GetInt(MergeableItemsShopController.PREFSNAME_BUYITEMFORADTARGET));
            Assert.Equal("Citrine", AdvertEntry());
            // Time must run at normal speed again once the ad is over.
            Assert.Equal(1, Time.timeScale);
            Do("wait 5");
            // Five more seconds of play lower the saved cooldown by about five.
            Assert.InRange(cooldown - ObscuredPrefs.GetInt(MergeableItemsShopController.PREFSNAME_BUYITEMFORADTIMER), 4, 6);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheFirstGiftDropsAGiftChestAndStartsTheTwoHourCountdown() {
            SavedGame(0, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            Do("press ShopButton");
            Assert.True(IsActive("ClaimGiftButton"));

            Do("press ClaimGiftButton");

            Assert.False(GameLogic.CurrentInGameUI.IsShopOpen);
            // The gift chest holds a gem three levels below the highest one: Garnet, level 5,
            // gives level 2.
            Assert.Equal(new[] { new MergeCellVO(MergeCellType.GIFT, Garnet - 3) }, Chests(MergeCellType.GIFT).Select(Cell));
            Do("press ShopButton");
            Assert.False(IsActive("ClaimGiftButton"));
            // The countdown starts at two hours, so a moment later it reads 01:59 and some
            // seconds.
            Assert.StartsWith("01:59:", Text("GiftTimerText"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void OpeningABoughtChestOffersAnUpgradeThatAnAdRaisesOnTheBoardAndInTheSave() {
            SavedGame(100, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            Do("press ShopButton", "press BuyGemButton", "press CloseShopButton");
            // The bought Amethyst lands as the only order chest.
            var chest = Chests(MergeCellType.ORDER).Single();

            Do($"tap {chest.row} {chest.col}");
            Assert.True(IsActive("ChestUpgradePopup"));
            Assert.Equal("Amethyst", Text("ChestUpgradeGemName"));
            // Watching the ad raises the gem from level 1 to 2, both on the board and in the saved
            // cell. The saved cell's key joins the row and column digits, so (1, 2) is
            // GridData_Cell_12. The popup then names the upgraded gem, Topaz.
            Do("press ChestUpgradeWatchAdButton", "wait 1");

            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, 2), Cell(chest));
            Assert.Equal(2, ObscuredPrefs.GetInt("GridData_Cell_" + chest.row + chest.col));
            Assert.Equal("Topaz", Text("ChestUpgradeGemName"));
            Do("press ChestUpgradeClaimButton");
            Assert.False(IsActive("ChestUpgradePopup"));
            Assert.True(BoardUsable());
            Assert.Equal(3, ObscuredPrefs.GetInt(MergeableItemsShopController.PREFSNAME_SHOPBUYCOUNT));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AChestAboveTheUpgradeCapOffersOnlyTheClaim() {
            // (1, 1) holds an order chest of level 5 (Order + Garnet), which is too high for an ad
            // upgrade.
            SavedGame(0, Empty, Empty, Empty, Empty, Order + Garnet, Garnet);
            Boot(1);

            Do("tap 1 1");

            Assert.True(IsActive("ChestUpgradePopup"));
            Assert.False(IsActive("ChestUpgradeWatchAdButton"));
            Do("press ChestUpgradeClaimButton");
            // Claiming opens the chest into the Garnet gem unchanged.
            Assert.Equal(new MergeCellVO(MergeCellType.ITEM, Garnet), Cell(1, 1));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheBackButtonClosesThePopupThenTheShopThenAsksToQuit() {
            SavedGame(0, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            Do("press ShopButton", "press BuyGemButton 2");
            Assert.Equal("Item is locked", Text("PopupTitle"));

            // Each escape closes the topmost layer: first the popup, then the shop, and with
            // nothing open it asks to quit.
            Do("key escape");
            Assert.Null(Text("PopupTitle"));
            Assert.True(GameLogic.CurrentInGameUI.IsShopOpen);
            Do("key escape");
            Assert.False(GameLogic.CurrentInGameUI.IsShopOpen);
            Do("key escape");
            Assert.Equal("Quit", Text("PopupTitle"));
            // Answering NO leaves the game running and the board usable.
            Do("press NO");
            Assert.Null(Text("PopupTitle"));
            Assert.True(BoardUsable());
            Assert.False(Engine.QuitRequested);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AfterARestartGoldFightBoardShopTutorialAndGiftAreAsTheyWere() {
            SavedGame(100, Empty, Empty, Empty, Empty, Empty, Garnet);
            Boot(1);
            // Buys one Amethyst and claims the gift, then opens the gift chest and lets 12 seconds
            // pass before the state is recorded.
            Do("press ShopButton", "press BuyGemButton", "press ClaimGiftButton", "wait 1");
            var gift = Chests(MergeCellType.GIFT).Single();
            Do($"tap {gift.row} {gift.col}", "wait 12");
            var board = Cells().Select(Cell).ToList();
            // The opened gift gave a gem below Garnet.
            Assert.Contains(board, c => c.type == MergeCellType.ITEM && c.itemLevel < Garnet);
            var hud = new[] { "GoldText", "DamageText", "StartLevelText", "EncounterText" }.Select(Text).ToList();
            // Gold, encounter, wave and fight level are recorded for comparison after the restart.
            var progress = (GameLogic.GoldAmount, GameLogic.CurrentEncounter, GameLogic.CurrentWave, GameLogic.CurrentFightLevel);

            Restart(1);

            Assert.Equal(board, Cells().Select(Cell));
            // Every cell whose type is ITEM or above holds a gem or a chest, and each must get an
            // active view again.
            Assert.Equal(board.Count(c => c.type >= MergeCellType.ITEM), Engine.FindAll<MergeItem>().Count(i => i.gameObject.activeInHierarchy));
            Assert.Equal(hud, new[] { "GoldText", "DamageText", "StartLevelText", "EncounterText" }.Select(Text));
            Assert.Equal(progress, (GameLogic.GoldAmount, GameLogic.CurrentEncounter, GameLogic.CurrentWave, GameLogic.CurrentFightLevel));
            Assert.True(GameLogic.CurrentMergeManager.TutorialDone);
            Assert.False(IsActive("Tutorials"));
            Do("press ShopButton");
            // The raised price, 65 after one Amethyst, and the claimed gift with its running timer
            // both survive the restart.
            Assert.Equal("65", EntryPrice("Amethyst"));
            Assert.False(IsActive("ClaimGiftButton"));
            Assert.StartsWith("01:59:", Text("GiftTimerText"));
            Assert.Empty(Errors);
        }

        // A saved game made beforehand: the tutorial done, the gold, the experience of a player who merged this far (player
        // level 4 of 5, far from the next level-up popup) and the 2x3 board's cells row by row (a gem's level, an order chest's
        // Order + level, or Empty).
        static void SavedGame(double gold, params int[] cells) {
            ObscuredPrefs.SetInt(MergeManager.PREFSNAME_TUTORIAL_STEP, 7);
            ObscuredPrefs.SetDouble(GameLogic.PREFSNAME_GOLD_AMOUNT, gold);
            ObscuredPrefs.SetDouble(GameLogic.PREFSNAME_PLAYER_EXPERIENCE, 300);
            ObscuredPrefs.SetInt("GridData_NumRows", 2);
            ObscuredPrefs.SetInt("GridData_NumColumns", 3);
            for (int i = 0; i < 6; i++) {
                // The division and remainder are done before the strings join, so i = 5 gives row
                // 1, column 2 and the key GridData_Cell_12. Cells beyond those passed in are saved
                // as Empty.
                ObscuredPrefs.SetInt("GridData_Cell_" + i / 3 + i % 3, i < cells.Length ? cells[i] : Empty);
            }
        }

        /// <summary>
        /// Reads the grid model, not the item views.
        /// </summary>
        static MergeCellVO Cell(int row, int col) => Core.GetMergeCellVOAt(row, col);

        static MergeCellVO Cell((int row, int col) cell) => Cell(cell.row, cell.col);

        // The board's cells, holes left out.
        static List<(int row, int col)> Cells() {
            var core = Core;
            var cells = new List<(int, int)>();
            for (int r = 0; r < core.NumRows; r++) {
                for (int c = 0; c < core.NumColumns; c++) {
                    if (core.GetMergeCellVOAt(r, c).type != MergeCellType.NONE) {
                        cells.Add((r, c));
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// With the default NONE, every cell whose type is above ITEM counts as a chest; any other
        /// type picks only cells of that type.
        /// </summary>
        static List<(int row, int col)> Chests(MergeCellType type = MergeCellType.NONE) =>
            Cells().Where(c => type == MergeCellType.NONE ? Cell(c).type > MergeCellType.ITEM : Cell(c).type == type).ToList();

        /// <summary>
        /// The manager counts the reasons that block the board, such as the open shop; zero means
        /// the board takes input.
        /// </summary>
        static bool BoardUsable() => (int)typeof(MergeManager).GetField("_boardNotUsableReasonCount", Private).GetValue(GameLogic.CurrentMergeManager) == 0;

        // A player first closes the level-up popup that the fight may have opened over the board.
        static void ClosePopups() {
            if (IsActive("LevelUpPopup")) {
                Do("wait 0.6", "press LevelUpCloseButton", "wait 0.2");
            }
        }

        /// <summary>
        /// Returns the chest's own coordinates, which hold the opened gem afterwards.
        /// </summary>
        static (int row, int col) Open((int row, int col) chest) {
            ClosePopups();
            Do($"tap {chest.row} {chest.col}");
            return chest;
        }

        // A drag, made again when a popup opened over the board during it and cancelled it.
        static void Drag((int row, int col) from, (int row, int col) to) {
            var before = Cell(from);
            // If the source cell still equals its value from before, the drag counts as cancelled.
            // A drag that leaves the source as it was is therefore tried three times in all.
            for (int i = 0; i < 3 && Cell(from).Equals(before); i++) {
                ClosePopups();
                Do($"drag {from.row} {from.col} {to.row} {to.col}");
            }
        }

        static bool Inside(Transform t, Transform root) {
            // Walks up the parent chain from t; the result is true when root is t itself or one of
            // its ancestors.
            for (; t != null; t = t.parent) {
                if (t == root) return true;
            }
            return false;
        }

        /// <summary>
        /// The first active Text of that name under the entry, or null when there is none.
        /// </summary>
        static string EntryText(Component entry, string name) => Engine.FindAll<UnityEngine.UI.Text>()
            .FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy && Inside(t.transform, entry.transform))?.text;

        // The price that the gem's shop entry shows, affordable or not.
        static string EntryPrice(string gem) {
            var entry = Engine.FindAll<MergeableItemsShopEntry>().First(e => e.gameObject.activeInHierarchy && EntryText(e, "ItemName") == gem);
            // One of PriceActive or PriceInactive is expected to be active; when neither is, the
            // result is null.
            return EntryText(entry, "PriceActive") ?? EntryText(entry, "PriceInactive");
        }

        // The gem whose shop entry offers the ad button.
        static string AdvertEntry() => Engine.FindAll<UnityEngine.UI.Button>().Where(b => b.name == "AdvertButton" && b.gameObject.activeInHierarchy)
            .Select(b => EntryText(b.transform.parent, "ItemName")).Single();

        // Whether the trigger was set on the named object's animator (the stand-in keeps the set triggers).
        static bool Triggered(string objectName, string trigger) {
            var animator = Engine.FindAll<Animator>().First(a => a.name == objectName);
            // Reads the Animator's private trigger table; a trigger that was never set counts as
            // false.
            var triggers = (Dictionary<string, bool>)typeof(Animator).GetField("_triggers", Private).GetValue(animator);
            return triggers.TryGetValue(trigger, out var set) && set;
        }
    }
}

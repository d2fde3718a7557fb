/*
 * Drives the ascend feature through scripted presses, waits and taps. The tests fight until the
 * required wave, press the ascend button and check that the run starts over in World1 with
 * currency paid. They also check that the ascend shop's upgrade raises damage and outlasts a
 * Restart, and that an early ascend is refused with a logged error. The two helpers loop a bounded
 * number of times and end in an assertion, so a game that never shows the button or never drops a
 * chest fails the test instead of stalling it.
 */
using Fight;
using Merge;
using UnityEngine;
using Xunit;

namespace MergeFight.Tests {
    public class AscendJobTests : GameTest {
        [Fact]
        public void AscendButtonShowsAfterEnoughWavesAndAscendingPaysCurrencyAndStartsOver() {
            Boot();
            PlayTutorial();
            Assert.False(IsActive("AscendButton"));

            // The button is expected only at wave 2 or later, which the next assertion checks.
            PlayUntilAscendButtonShows();
            Assert.True(GameLogic.CurrentWave >= 2);
            Do("press AscendButton", "wait 3");

            // Ascending starts the run over in World1. Gold, player level, start level and
            // encounter go back to their first values, and the ascend currency now reads 10.
            Assert.Equal("World1", Engine.ActiveSceneName);
            Assert.Equal(1, GameLogic.CurrentAscend);
            Assert.Equal("10", Text("AscendCurrencyText"));
            Assert.Equal("0", Text("GoldText"));
            Assert.Equal("1", Text("PlayerLevelText"));
            Assert.Equal("1", Text("StartLevelText"));
            Assert.Equal("0 / 2", Text("EncounterText"));
            Assert.False(IsActive("AscendButton"));
            var core = Core;
            Assert.Equal((2, 3), (core.NumRows, core.NumColumns));
            // After the scene reload each of these managers must exist exactly once.
            Assert.Single(Engine.FindAll<GameLogic>());
            Assert.Single(Engine.FindAll<ProgressInfo>());
            Assert.Single(Engine.FindAll<FightManager>());
            Assert.Single(Engine.FindAll<MergeManager>());
            Assert.Single(Engine.FindAll<InGameUIManager>());

            OpenAChest();
            // Up to 30 one-second waits for the fight to win its first encounter with the opened
            // gem.
            for (int i = 0; i < 30 && GameLogic.CurrentEncounter == 0; i++) {
                Do("wait 1");
            }
            Assert.Equal(1, GameLogic.CurrentEncounter);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AscendShopBuysAnUpgradeLevelThatRaisesDamageAndSurvivesARestart() {
            Boot();
            PlayTutorial();
            PlayUntilAscendButtonShows();
            Do("press AscendButton", "wait 3");
            OpenAChest();
            Do("wait 3");
            Assert.Equal("5", Text("DamageText"));

            // Worked numbers: the upgrade costs 5 of the 10 currency and multiplies damage by 1.5.
            // So 5 becomes 7.5, which is shown rounded as 8, and the next level's price shows as
            // 10.
            Do("press AscendShopButton", "press AscendUpgradeButton 1");

            Assert.Equal("5", Text("AscendCurrencyText"));
            Assert.Equal("x1.5", Text("UpgradeLevel"));
            Assert.Equal("10", Text("UpgradePrice"));
            Assert.Equal(7.5, GameLogic.CurrentMergeManager.CurrentWeaponDamage);
            Assert.Equal("8", Text("DamageText"));

            // With 5 currency and a price of 10, this second press changes nothing.
            Do("press AscendUpgradeButton 1");
            Assert.Equal("5", Text("AscendCurrencyText"));
            Assert.Equal("x1.5", Text("UpgradeLevel"));

            // The currency, the ascend count and the bought upgrade level must all be the same
            // after the restart.
            Restart();
            Do("press AscendShopButton");
            Assert.Equal("5", Text("AscendCurrencyText"));
            Assert.Equal(1, GameLogic.CurrentAscend);
            Assert.Equal("x1.5", Text("UpgradeLevel"));
            Assert.Equal("8", Text("DamageText"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AscendingBelowTheRequiredWaveChangesNothing() {
            Boot();
            PlayTutorial();
            var gold = Text("GoldText");

            // The button is hidden this early, so the handler is called directly. It refuses and
            // logs the one expected error.
            Do("call InGameUIManager.Evt_AscendButton", "wait 2");

            Assert.Equal(0, GameLogic.CurrentAscend);
            Assert.Equal("0", Text("AscendCurrencyText"));
            Assert.Equal(gold, Text("GoldText"));
            Assert.Contains(Engine.FindAll<MergeItem>(), item => item.MyMergeCellType == MergeCellType.ITEM && item.gameObject.activeInHierarchy);
            Assert.Single(Engine.FindAll<MergeManager>());
            Assert.Equal(new[] { "Can't ascend, level not enough" }, Errors);
        }

        // Fights on, closing level-up popups and collecting coins, until the ascend button shows.
        static void PlayUntilAscendButtonShows() {
            // At most 60 rounds of five seconds, about five minutes of game time. A level-up popup
            // that opened is closed before fighting on.
            for (int i = 0; i < 60 && !IsActive("AscendButton"); i++) {
                Do("wait 5", "collect");
                if (IsActive("LevelUpCloseButton")) {
                    Do("press LevelUpCloseButton", "wait 1");
                }
            }
            Assert.True(IsActive("AscendButton"));
        }

        // Waits for a free chest to drop on the board and taps it open.
        static void OpenAChest() {
            var core = Core;
            for (int i = 0; i < 30; i++) {
                Do("wait 1");
                for (int r = 0; r < core.NumRows; r++) {
                    for (int c = 0; c < core.NumColumns; c++) {
                        if (core.GetMergeCellVOAt(r, c).type == MergeCellType.BOX) {
                            // A tapped chest must turn into a gem right away.
                            Do("wait 1", "tap " + r + " " + c, "wait 1");
                            Assert.Equal(MergeCellType.ITEM, core.GetMergeCellVOAt(r, c).type);
                            return;
                        }
                    }
                }
            }
            Assert.Fail("no chest dropped");
        }
    }
}

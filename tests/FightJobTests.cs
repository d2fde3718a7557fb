/*
 * Plays the fight side of the game through scripted player commands (press, tap, drag, wait,
 * collect, pause, resume) and stepped frames, then checks game state, board cells, on-screen texts
 * and which objects are active. Most tests boot, play the tutorial, and then call RunUntil with a
 * hand (Fight or Play) that acts every half second of game time. Some also pass a watch that steps
 * frames itself to catch states that last only a moment. Board, Floaters, Coins, Enemies, Hero and
 * Hand read the live scene. The idle-money tests move the saved pause time back through
 * ObscuredPrefs before restarting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using Fight;
using Merge;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MergeFight.Tests {
    // The fight side's jobs (DESIGN section 6: 2, 3, 4, 5, 12, 13) played through the example's scenes.
    public class FightJobTests : GameTest {
        [Fact]
        public void TheTutorialLeadsStepByStepIntoTheFightAndAQuitResumesEachStep() {
            Boot();
            Step("FirstBoxTutorial", "press TutorialFirstChestButton", "wait 1");
            // The first chest drops a level-0 item at row 1, column 1.
            Assert.Contains(("ITEM", 1, 1, 0), Board());
            Step("SecondBoxTutorial", "press TutorialSecondChestButton", "wait 1");
            Step("DragToMerge", "drag 1 1 1 2", "wait 2");
            // Dragging the level-0 item from (1,1) onto the one at (1,2) leaves a single level-1
            // item at the drop cell.
            Assert.Equal(new[] { ("ITEM", 1, 2, 1) }, Board());
            Step("AdvancePopup", "press AdvanceCloseButton", "wait 1");
            // Five presses stay inside this step, and no enemy has appeared by the end of it.
            Step("SpamButtonForChests", "press TutorialFightButton", "press TutorialFightButton", "press TutorialFightButton",
                "press TutorialFightButton", "press TutorialFightButton", "wait 1");
            Assert.Empty(Enemies());

            // The sixth press ends the tutorial and starts the fight against the first enemy.
            Do("press TutorialFightButton", "wait 1.5");

            Assert.False(IsActive("Tutorials"));
            Assert.True(GameLogic.CurrentMergeManager.TutorialDone);
            Assert.Equal("Enemy0", Assert.Single(Enemies()).name);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FightingLowersTheEnemysHealthAndKillsPayGoldExperienceAndChestsAsWavesAndLevelsAdvance() {
            Boot();
            PlayTutorial();
            var fight = GameLogic.CurrentFightManager;
            // Fight presses the fight button every half second, and the enemy must lose some
            // health within 5 seconds.
            Assert.True(RunUntil(() => fight.CurrentEnemyHP < fight.CurrentEnemy.EnemyHP, 5, Fight));
            // Reads the hero's private animator and its private _ints dictionary to check that the
            // "Random" attack parameter lies in 0..4.
            var heroAnimator = typeof(ProtagonistAppearance).GetField("_MainAnimator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Hero());
            var attackClips = (Dictionary<string, int>)typeof(Animator).GetField("_ints", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(heroAnimator);
            Assert.InRange(attackClips["Random"], 0, 4);
            // Every active hit particle must sit exactly at the single enemy's HitParticleTarget.
            var hitParticles = Engine.FindAll<HitParticle>().Where(p => p.gameObject.activeInHierarchy).ToList();
            Assert.NotEmpty(hitParticles);
            Assert.All(hitParticles, p => Assert.Equal(Enemies().Single().HitParticleTarget.position, p.transform.position));
            var shown = Floaters().Select(Value).ToList();
            // The health lost must match the sum of the shown floaters, with up to 0.5 slack per
            // floater; for example, floaters of 12, 12 and 13 allow a loss between 35.5 and 38.5.
            Assert.InRange(fight.CurrentEnemy.EnemyHP - fight.CurrentEnemyHP, shown.Sum() - shown.Count * 0.5, shown.Sum() + shown.Count * 0.5);
            // The health bar fill is the remaining fraction of the enemy's HP, compared to 4
            // decimal places.
            Assert.Equal((float)(fight.CurrentEnemyHP / fight.CurrentEnemy.EnemyHP), Find<Image>("EnemyHealthFill").fillAmount, 4);

            double experience = GameLogic.PlayerExperience;
            // CurrentEncounter reaching 1 marks the first kill, which must drop coins and raise
            // experience.
            Assert.True(RunUntil(() => GameLogic.CurrentEncounter == 1, 30, Fight));
            Assert.NotEmpty(Coins());
            Assert.True(GameLogic.PlayerExperience > experience);
            double gold = GameLogic.GoldAmount;
            // After 2 seconds the dropped coins have reached the counter, and GoldText shows the
            // gold in invariant culture.
            Engine.Run(2);
            Assert.True(GameLogic.GoldAmount > gold);
            Assert.Equal(GameLogic.GoldAmount.ToString(CultureInfo.InvariantCulture), Text("GoldText"));

            bool waveShown = false, bossShown = false;
            // The watch steps each frame itself and records the wave text and the boss banner,
            // which are only visible for a while before the level changes.
            Assert.True(RunUntil(() => GameLogic.CurrentFightLevel == 1, 300, Fight, () => {
                Engine.Frame();
                waveShown |= GameLogic.CurrentWave == 1 && Text("EncounterText") == "1 / 2";
                bossShown |= fight.CurrentEnemy.IsBoss && Text("NotificationBossBattleLabel") == "Boss battle!";
            }));

            Assert.True(waveShown);
            Assert.True(bossShown);
            // After the first level there have been six kills and two waves, and the counters
            // within the wave and the level are back at 0.
            Assert.Equal((6, 2, 0, 0), (GameLogic.CurrentEncounter, GameLogic.CurrentWave, GameLogic.CurrentEncounterInWave, GameLogic.CurrentWaveInLevel));
            Assert.Equal(("2", "0 / 2"), (Text("StartLevelText"), Text("EncounterText")));
            Assert.Equal(("Level 2", "Green Meadows"), (Text("NewLevelNumber"), Text("NewLevelWorldTitle")));
            bool critShown = false;
            // A critical hit shows as a red floater at twice the weapon damage with a ±5% spread;
            // for example, damage 10 allows values from round(19)=19 to round(21)=21.
            Assert.True(RunUntil(() => critShown, 120, Fight, () => {
                Engine.Frame();
                double damage = GameLogic.CurrentMergeManager.CurrentWeaponDamage;
                critShown = Floaters().Any(f => f.color.Equals(Color.red) && Value(f) >= Math.Round(damage * 0.95 * 2) && Value(f) <= Math.Round(damage * 1.05 * 2));
            }));
            bool chestFromKill = false;
            // The watch records the kill count and the board size before each frame it steps. A
            // frame in which both grow shows a chest dropped by a kill, not one added by the hand,
            // which acts on other passes.
            Assert.True(RunUntil(() => chestFromKill, 300, Play, () => {
                int kills = GameLogic.CurrentEncounter, items = Board().Count;
                Engine.Frame();
                chestFromKill = GameLogic.CurrentEncounter > kills && Board().Count > items;
            }));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnEnemyTakesNoDamageWhileItDiesNorUntilTheNextHasWalkedIn() {
            Boot();
            PlayTutorial();
            var fight = GameLogic.CurrentFightManager;
            // Runs until the enemy's HP reaches 0, then checks that its HP does not change for
            // half a second while it dies.
            Assert.True(RunUntil(() => fight.CurrentEnemyHP <= 0, 30, Fight));
            double hp = fight.CurrentEnemyHP;
            Assert.False(RunUntil(() => fight.CurrentEnemyHP != hp, 0.5f, Fight));
            Assert.True(RunUntil(() => GameLogic.CurrentEncounter == 1, 30, Fight));
            // No hand is needed here: the next enemy appears at full HP on its own.
            Assert.True(RunUntil(() => fight.CurrentEnemyHP == fight.CurrentEnemy.EnemyHP, 5));

            // While the new enemy walks in, 0.9 seconds of fighting must do no damage at all.
            Assert.False(RunUntil(() => fight.CurrentEnemyHP < fight.CurrentEnemy.EnemyHP, 0.9f, Fight));

            Assert.True(RunUntil(() => fight.CurrentEnemyHP < fight.CurrentEnemy.EnemyHP, 5, Fight));
            Assert.Empty(Errors);
        }

        [Fact]
        public void CollectSendsTheLyingCoinsToTheGoldCounterAtOnce() {
            Boot();
            PlayTutorial();
            // 16 gold over 10 coins: nine of 1 and a last one of 7.
            foreach (var (field, value) in new (string, object)[] { ("_LootGoldAmountMin", 16d), ("_LootGoldAmountMax", 17d), ("_LootGoldVisualCoinsAmountMin", 10), ("_LootGoldVisualCoinsAmountMax", 11) }) {
                // Writes private loot fields on the current enemy before it dies, so its drop uses
                // these amounts.
                typeof(EnemyScriptable).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameLogic.CurrentFightManager.CurrentEnemy, value);
            }
            double gold = GameLogic.GoldAmount;
            Assert.True(RunUntil(() => Coins().Count > 0, 30, Fight));
            // The extra 0.45 seconds lets the coins land and lie before they are collected.
            Engine.Run(0.45f);

            Do("collect", "wait 0.4");

            Assert.Empty(Coins());
            Assert.Equal(gold + 16, GameLogic.GoldAmount);
            Assert.Equal(GameLogic.GoldAmount.ToString(CultureInfo.InvariantCulture), Text("GoldText"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void FinishingTheFirstWorldLoadsTheSecondBehindTheCoverAndFinishingTheLastShowsTheEnd() {
            Boot();
            PlayTutorial();
            // Play keeps fighting, opening chests and merging until CurrentWorld becomes 1, the
            // second world.
            Assert.True(RunUntil(() => GameLogic.CurrentWorld == 1, 400, Play));

            // The cover must appear first; World2 loads behind it, and then the cover clears once
            // an enemy is present.
            Assert.True(RunUntil(() => IsActive("WorldUpCover"), 3));
            Assert.True(RunUntil(() => Engine.ActiveSceneName == "World2", 3));
            Assert.True(RunUntil(() => Text("NewLevelWorldTitle") == "Burning Sands", 1));
            Assert.Equal("Level 3", Text("NewLevelNumber"));
            Assert.True(RunUntil(() => !IsActive("WorldUpCover") && Enemies().Any(), 5));
            Assert.Equal("Enemy1", Enemies().Single().name);
            // Every merge tile's Main child must show the second world's tile sprite.
            Assert.All(Engine.FindAll<MergeTile>(), tile => Assert.Equal("TileMain2", Child(tile.transform, "Main").GetComponent<SpriteRenderer>().sprite.name));
            int kills = GameLogic.CurrentEncounter;
            Assert.True(RunUntil(() => GameLogic.CurrentEncounter > kills, 30, Play));

            Assert.True(RunUntil(() => Text("PopupTitle") == "End!", 600, Play));
            Do("press OK");
            Assert.Null(Text("PopupTitle"));
            // Closing the end popup leaves CurrentWorld at 1.
            Assert.Equal(1, GameLogic.CurrentWorld);
            Assert.Empty(Errors);
        }

        [Fact]
        public void EnoughExperienceOpensTheLevelUpPopupAndClosingItSwapsTheHeroAndResumesTheFight() {
            Boot();
            PlayTutorial();
            var fight = GameLogic.CurrentFightManager;
            double gold = 0;
            // With no hand, the watch saves the gold before each frame, so the 50 gold bonus is
            // measured against the gold just before the popup opened.
            Assert.True(RunUntil(() => IsActive("LevelUpPopup"), 120, null, () => {
                gold = GameLogic.GoldAmount;
                Engine.Frame();
            }));

            Assert.Equal(gold + 50, GameLogic.GoldAmount);
            Assert.Equal("50", Text("LevelUpGold"));
            Assert.Equal("+10% Spell Power", Text("LevelUpDamage"));
            Assert.Equal(("1", "2"), (Text("LevelUpPreviousLevel"), Text("LevelUpLevel")));
            Assert.Equal("13", Text("DamageText"));
            var oldHero = Hero();
            Assert.Equal("Protagonist0(Clone)", oldHero.name);
            var chest = Board().First(c => c.type != "ITEM");
            // While the popup is open, tapping the chest does not open it and the enemy stays at
            // full HP.
            Do($"tap {chest.row} {chest.column}", "wait 1");
            Assert.Contains(chest, Board());
            Assert.Equal(fight.CurrentEnemy.EnemyHP, fight.CurrentEnemyHP);

            Do("press LevelUpCloseButton", "wait 0.2");

            Assert.False(IsActive("LevelUpPopup"));
            // The old hero has been destroyed, and a destroyed Unity object compares equal to
            // null.
            Assert.True(oldHero == null);
            Assert.Equal("Protagonist1(Clone)", Hero().name);
            Assert.Equal("Weapon1(Clone)", Assert.Single(Hand()).name);
            Assert.Equal("2", Text("PlayerLevelText"));
            Do($"tap {chest.row} {chest.column}");
            // Once the popup is closed, the same tap turns the chest into an item in the same
            // cell.
            Assert.Contains(Board(), c => (c.type, c.row, c.column) == ("ITEM", chest.row, chest.column));
            Assert.True(RunUntil(() => fight.CurrentEnemyHP < fight.CurrentEnemy.EnemyHP, 5));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ANewWeaponReplacesTheOldOneInTheHeroesHand() {
            Boot();
            // Plays through the tutorial's merge without Step's restarts, then restarts once so
            // the hero starts holding the first weapon.
            Do("wait 1", "press TutorialFirstChestButton", "wait 1", "press TutorialSecondChestButton", "wait 1", "drag 1 1 1 2", "wait 2");
            Restart();
            var oldWeapon = Assert.Single(Hand());

            // Closing the advance popup and waiting 5.6 seconds must destroy the old weapon and
            // put Weapon1 in the hand.
            Do("press AdvanceCloseButton", "wait 5.6");

            Assert.True(oldWeapon == null);
            Assert.Equal("Weapon1(Clone)", Assert.Single(Hand()).name);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AStartAfterTenMinutesAwayOpensTheIdleMoneyPopupAndClosingItPaysTheAmountInCoins() {
            Boot();
            PlayTutorial();
            // 23 minutes is 1380 seconds, which is the figure the amount below is worked out from.
            LeaveFor(23);

            Restart(1.5f);

            Assert.True(IsActive("IdleMoneyPopup"));
            // 1380 s of 1 s attacks at 12 damage, times 1/60, over the goblin's 30 HP, times its 10 gold: coins of 5 and a last of 2.
            Assert.Equal("92", Text("IdleMoneyAmount"));
            // Nothing has been paid yet while the popup is open.
            Assert.Equal("0", Text("GoldText"));

            Do("press IdleMoneyCloseButton", "collect", "wait 1");

            Assert.False(IsActive("IdleMoneyPopup"));
            Assert.Equal(92, GameLogic.GoldAmount);
            Assert.Equal("92", Text("GoldText"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void IdleMoneyFacingABossIsWorkedOutOnTheEnemyBeforeIt() {
            Boot();
            PlayTutorial();
            // Saves progress at wave 1, wave-in-level 1, encounter 5 and encounter-in-wave 2, so
            // the restart faces the boss.
            ObscuredPrefs.SetInt(GameLogic.PREFSNAME_CURRENT_WAVE, 1);
            ObscuredPrefs.SetInt(GameLogic.PREFSNAME_CURRENT_WAVE_IN_LEVEL, 1);
            ObscuredPrefs.SetInt(GameLogic.PREFSNAME_CURRENT_ENCOUNTER, 5);
            ObscuredPrefs.SetInt(GameLogic.PREFSNAME_CURRENT_ENCOUNTER_IN_WAVE, 2);
            LeaveFor(30);

            Restart(1.5f);

            Assert.True(GameLogic.CurrentFightManager.CurrentEnemy.IsBoss);
            Assert.True(IsActive("IdleMoneyPopup"));
            // 30 minutes give 360 (worked out as above); over the boss's 150 HP times its 60 gold that would be 144, but the encounter
            // before it is a goblin (120) or an orc (112).
            Assert.Contains(Text("IdleMoneyAmount"), new[] { "120", "112" });
            Assert.Empty(Errors);
        }

        [Fact]
        public void PauseAndResumeAfterAShortAbsencePayNothingAndRestartTheWindow() {
            Boot();
            PlayTutorial();
            Do("pause");
            // Nine minutes away is under the ten-minute window, so no popup may open.
            ObscuredPrefs.SetLong(GameLogic.PREFSNAME_DATETIME_LAST_PAUSED, DateTime.Now.AddMinutes(-9).ToBinary());

            Do("resume", "wait 2");

            Assert.False(IsActive("IdleMoneyPopup"));
            // The resume writes a fresh pause time, so the saved time must now be less than a
            // minute old.
            Assert.True(DateTime.Now - DateTime.FromBinary(ObscuredPrefs.GetLong(GameLogic.PREFSNAME_DATETIME_LAST_PAUSED)) < TimeSpan.FromMinutes(1));
            Assert.Empty(Errors);
        }

        // Sees the tutorial's prompt, quits and starts again to see it come back, then plays the step.
        void Step(string prompt, params string[] commands) {
            // The message names the prompt, so a failure shows which tutorial step was missing.
            Assert.True(IsActive(prompt), prompt);
            Restart();
            Assert.True(IsActive(prompt), prompt + " after a restart");
            Do(commands);
        }

        // The app goes to the background and its saved pause time is put the given minutes back, as if the phone was left that long.
        static void LeaveFor(int minutes) {
            Do("pause");
            // The pause time is saved as DateTime.ToBinary, and DateTime.FromBinary reads it back.
            ObscuredPrefs.SetLong(GameLogic.PREFSNAME_DATETIME_LAST_PAUSED, DateTime.Now.AddMinutes(-minutes).ToBinary());
        }

        // Runs frames until done (false after the given seconds of game time); the hand acts every half second. A watch runs
        // each of the other frames itself, to see what happens in it.
        static bool RunUntil(Func<bool> done, float seconds, Action hand = null, Action watch = null) {
            // handAt starts at 0, so the hand acts on the first pass.
            float end = Time.time + seconds, handAt = 0;
            while (!done()) {
                // The deadline is checked only while done is false, so a condition that is already
                // true returns true without stepping any frame. Tests that assert false rely on
                // the condition staying false for the whole span.
                if (Time.time >= end) {
                    return false;
                }
                // The hand takes priority over the watch. On every other pass the watch runs
                // instead, and it must step a frame itself or game time never advances and the
                // deadline is never reached.
                if (hand != null && Time.time >= handAt) {
                    hand();
                    handAt = Time.time + 0.5f;
                }
                else if (watch != null) {
                    watch();
                }
                else {
                    Engine.Frame();
                }
            }
            return true;
        }

        // A player in the fight: closes the level-up popup and taps the fight button.
        static void Fight() {
            // Closing an open level-up popup first lets the fight go on through level-ups.
            if (IsActive("LevelUpCloseButton")) {
                Do("press LevelUpCloseButton");
            }
            Do("press FightButton");
        }

        // A player in a long fight: closes what the fight opens, taps the fight button, opens chests and merges two equal gems;
        // the world change's full-screen cover takes no touches through to the board.
        static void Play() {
            // While the cover is up, this pass does nothing at all.
            if (IsActive("WorldUpCover")) {
                return;
            }
            foreach (var close in new[] { "LevelUpCloseButton", "AdvanceCloseButton", "ChestUpgradeCloseButton" }) {
                if (IsActive(close)) {
                    Do("press " + close);
                }
            }
            Do("press FightButton");
            var cells = Board();
            // Taps every chest cell from the board as read before the taps; chests opened here
            // become items that can be merged on later passes.
            foreach (var chest in cells.Where(c => c.type != "ITEM")) {
                Do($"tap {chest.row} {chest.column}");
            }
            // Finds the first level with at least two items and drags the first of them onto the
            // second.
            var pair = cells.Where(c => c.type == "ITEM").GroupBy(c => c.level).FirstOrDefault(g => g.Count() > 1)?.Take(2).ToArray();
            if (pair != null) {
                Do($"drag {pair[0].row} {pair[0].column} {pair[1].row} {pair[1].column}");
            }
        }

        // The board's occupied cells as the core holds them.
        static List<(string type, int row, int column, int level)> Board() {
            var core = Core;
            var cells = new List<(string, int, int, int)>();
            for (int r = 0; r < core.NumRows; r++) {
                for (int c = 0; c < core.NumColumns; c++) {
                    var cell = core.GetMergeCellVOAt(r, c);
                    // Keeps only cell types ordered after EMPTY. Items show as "ITEM" and chests
                    // under their own type name.
                    if (cell.type > MergeCellType.EMPTY) {
                        cells.Add((cell.type.ToString(), r, c, cell.itemLevel));
                    }
                }
            }
            return cells;
        }

        static List<Text> Floaters() => Engine.FindAll<Text>().Where(t => t.name == "DamageFloaterText" && t.gameObject.activeInHierarchy).ToList();

        /// <summary>
        /// Parses a floater's text in invariant culture; text that is not a number throws.
        /// </summary>
        static double Value(Text text) => double.Parse(text.text, CultureInfo.InvariantCulture);

        static List<FightDroppedCoin> Coins() => Engine.FindAll<FightDroppedCoin>().Where(c => c.gameObject.activeInHierarchy).ToList();

        static List<EnemyAppearance> Enemies() => Engine.FindAll<EnemyAppearance>().Where(e => e.gameObject.activeInHierarchy).ToList();

        static ProtagonistAppearance Hero() => Find<ProtagonistAppearance>();

        static List<Transform> Hand() {
            var hand = Child(Hero().transform, "WeaponParent");
            // Lists every child of the hero's WeaponParent, which is the weapon or weapons held.
            return Enumerable.Range(0, hand.childCount).Select(hand.GetChild).ToList();
        }

        static Transform Child(Transform parent, string name) =>
            Enumerable.Range(0, parent.childCount).Select(parent.GetChild).First(t => t.name == name);

        /// <summary>
        /// Returns the first component of type T that is active and has this name, and throws if
        /// there is none.
        /// </summary>
        static T Find<T>(string name) where T : Component => Engine.FindAll<T>().First(c => c.name == name && c.gameObject.activeInHierarchy);
    }
}

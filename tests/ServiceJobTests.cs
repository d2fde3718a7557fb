/*
 * Boots the example game and checks the services around it: audio through AudioManager, Firebase
 * startup and remote config, rewarded, interstitial and banner ads, MergeTimeManager's delayed and
 * repeated actions and saved timestamps, and GameAnalytics events from play. Each test gets a
 * fresh engine and prefs file from GameTest, drives the game with its commands and Engine.Run, and
 * most end by asserting that nothing was logged as an error. Private fields are read or set by
 * reflection where a test needs to watch or steer an inner state, such as the audio pools or the
 * preload flags of the ads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AudioLogic;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia.Ads;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

namespace MergeFight.Tests {
    public class ServiceJobTests : GameTest {
        /// <summary>
        /// Log lines can arrive on other threads, so they go into a concurrent queue, marked when
        /// they came off the main thread.
        /// </summary>
        readonly ConcurrentQueue<string> _logs = new ConcurrentQueue<string>();
        /// <summary>
        /// Taken while the test object is built; log lines from any other thread get the
        /// off-main-thread prefix.
        /// </summary>
        readonly int _mainThread = Environment.CurrentManagedThreadId;

        // Boots and waits (bounded) until Firebase has started, which happens a few frames after boot on a thread-pool
        // continuation queued to Loom, and until remote config has logged its values from the fetch that follows.
        void BootWithFirebase(string remoteConfig = null) {
            // A temp file is only written and made the fetch source when a config is given;
            // otherwise no fetch file is set here.
            string file = Path.Combine(Path.GetTempPath(), "mergefight-rc-" + Guid.NewGuid().ToString("N") + ".txt");
            if (remoteConfig != null) {
                File.WriteAllText(file, remoteConfig);
                Firebase.RemoteConfig.FirebaseRemoteConfig.FetchFile = file;
            }
            bool initialized = false;
            Action onInitialized = () => initialized = true;
            FirebaseStartup.OnInitialized += onInitialized;
            Application.logMessageReceived += (condition, stackTrace, type) =>
                _logs.Enqueue((Environment.CurrentManagedThreadId == _mainThread ? "" : "off the main thread: ") + condition);
            Boot();
            // Each poll runs an engine frame, so work queued to the main thread can run; the
            // result is asserted after unhooking the handler.
            SpinWait.SpinUntil(() => { Engine.Frame(); return initialized; }, TimeSpan.FromSeconds(10));
            FirebaseStartup.OnInitialized -= onInitialized;
            Assert.True(initialized);
            Assert.True(SpinWait.SpinUntil(() => { Engine.Frame(); return RemoteConfigLog() != null; }, TimeSpan.FromSeconds(10)));
            File.Delete(file);
        }

        string RemoteConfigLog() => _logs.FirstOrDefault(l => l.Contains("interstitials_enabled: "));

        /// <summary>
        /// Titles of the popups currently shown, read from active Text objects named PopupTitle.
        /// </summary>
        static List<string> PopupTitles() =>
            Engine.FindAll<UnityEngine.UI.Text>().Where(t => t.name == "PopupTitle" && t.gameObject.activeInHierarchy).Select(t => t.text).ToList();

        /// <summary>
        /// The common effect pool is a static array and may hold null slots, which are skipped.
        /// </summary>
        static IEnumerable<AudioSource> CommonPool() =>
            ((AudioSource[])typeof(AudioManager).GetField("efxSourceCommon", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Where(s => s != null);

        /// <summary>
        /// The priority pool is a list on the manager's instance rather than static.
        /// </summary>
        static IEnumerable<AudioSource> PriorityPool() =>
            (List<AudioSource>)typeof(AudioManager).GetField("efxSourceImportant", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.Instance);

        static AudioSource Music() => Engine.FindAll<AudioSource>().Find(s => s.name == "MusicSource1");

        // A returning player's save: tutorial done, a level-4 gem (which unlocks the shop's free gem for an ad) and a chest.
        static void SaveBoardWithAGemAndAChest() {
            ObscuredPrefs.SetInt("TutorialStep", 7);
            ObscuredPrefs.SetInt("GridData_NumRows", 2);
            ObscuredPrefs.SetInt("GridData_NumColumns", 3);
            for (int r = 0; r < 2; r++) {
                for (int c = 0; c < 3; c++) {
                    // Cell keys join row and column digits, so row 1 column 1 is GridData_Cell_11;
                    // the two filled cells are (0,0) and (1,1), every other cell gets -1.
                    ObscuredPrefs.SetInt("GridData_Cell_" + r + c, r == 0 && c == 0 ? 4 : r == 1 && c == 1 ? 1000000 : -1);
                }
            }
        }

        [Fact]
        public void MusicAndEffectsPlayThroughTheAudioManagerAndAnAdMutesThemUntilItEnds() {
            SaveBoardWithAGemAndAChest();
            Boot();
            // Music must already be playing one of the current world's clips right after boot.
            Assert.True(Music().isPlaying);
            Assert.Contains(Music().clip, ProgressInfo.WorldInfo.Music.Clips);

            Do("tap 1 1", "key escape");

            // The chest-open effect goes to the common pool, while the error popup sound goes to
            // the priority pool.
            Assert.Contains(CommonPool(), s => s.isPlaying && s.clip.name == "World1ChestOpen");
            Assert.Contains(PriorityPool(), s => s.isPlaying && s.clip.name == "World1ErrorPopup");

            // The stand-in's ad plays within one frame: this look is queued on the main thread between its opening and its end.
            bool? soundDuringAd = null, musicDuringAd = null, effectsEnabledDuringAd = null;
            // The readings stay null unless the queued check runs, and a null fails Assert.False,
            // so a check that never ran cannot pass.
            Action<string> onRewarded = source => Loom.QueueOnMainThread(() => {
                soundDuringAd = AudioManager.SoundOn;
                musicDuringAd = Music().isPlaying;
                effectsEnabledDuringAd = CommonPool().Concat(PriorityPool()).Any(s => s.enabled);
            });
            Adverts.OnRewardedFinishedEvent += onRewarded;
            // NO closes the open popup, then the shop's advert button plays a rewarded ad.
            Do("press NO", "press ShopButton", "press AdvertButton", "wait 1");
            Adverts.OnRewardedFinishedEvent -= onRewarded;

            Assert.False(soundDuringAd);
            Assert.False(musicDuringAd);
            Assert.False(effectsEnabledDuringAd);
            // Once the ad ends, sound and music are on again and every effect source is enabled.
            Assert.True(AudioManager.SoundOn);
            Assert.True(Music().isPlaying);
            Assert.All(CommonPool().Concat(PriorityPool()), s => Assert.True(s.enabled));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ASoundSettingSavedIsLoadedByTheKeptAudioManagerAtTheNextLaunch() {
            SaveBoardWithAGemAndAChest();
            Boot();
            // The saved result, checked after the restart, is sound off and music on.
            AudioManager.ToggleSoundOn(false, true);
            AudioManager.ToggleSoundOn(true, false);

            Restart();
            // The saved board comes back, so tapping the chest at 1,1 turns it into an item,
            // silently since sound is off.
            Do("tap 1 1");

            Assert.Contains(Engine.FindAll<Merge.MergeItem>(), i => i.Row == 1 && i.Column == 1 && i.MyMergeCellType == Merge.MergeCellType.ITEM);
            Assert.False(AudioManager.SoundOn);
            Assert.True(AudioManager.MusicOn);
            Assert.DoesNotContain(CommonPool(), s => s.clip.name == "World1ChestOpen");
            Assert.Empty(Errors);
        }

        [Fact]
        public void WithoutARemoteConfigFileEveryKeyLogsItsDefaultAndNoInterstitialIsShown() {
            int interstitials = 0;
            Action onInterstitial = () => interstitials++;
            Adverts.OnInterstitialStartedEvent += onInterstitial;
            BootWithFirebase();

            // Interstitials are off by default, so this attempt shows neither the break popup nor
            // an ad.
            GameLogic.AdsDisplayer.ShowInterstitialAttempt();
            Engine.Run(2f);
            Adverts.OnInterstitialStartedEvent -= onInterstitial;

            // The logged line lists every remote config key with its default, in this order, each
            // on its own line.
            Assert.Equal("\nremoteConfig_enabled: false\nupgradeable_gift_enabled: true\nbonus_max_level: 9\nnum_boxes_to_bonus: 6" +
                "\nbonus_max_level_offset: 4\nmergable_items_shop_level_offset: 3\nmergable_items_price_coefficient: 1.15" +
                "\ngeneric_bonus_capping: 7200\ninterstitials_enabled: false", RemoteConfigLog());
            Assert.Empty(PopupTitles());
            Assert.Equal(0, interstitials);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFetchedRemoteConfigTurnsInterstitialsOnAndOneShowsAfterTheCommercialBreak() {
            int interstitials = 0;
            Action onInterstitial = () => interstitials++;
            Adverts.OnInterstitialStartedEvent += onInterstitial;
            // The fetched file sets only interstitials_enabled; every other key keeps its default,
            // as the num_boxes_to_bonus check shows.
            BootWithFirebase("interstitials_enabled=true\n");

            GameLogic.AdsDisplayer.ShowInterstitialAttempt();
            Engine.Run(0.5f);
            // Half a second in, the COMMERCIAL BREAK popup is up and the ad has not started;
            // another half second later the ad has started and the popup is gone.
            Assert.Equal(new[] { "COMMERCIAL BREAK" }, PopupTitles());
            Assert.Equal(0, interstitials);
            Engine.Run(0.5f);
            Adverts.OnInterstitialStartedEvent -= onInterstitial;

            Assert.Contains("interstitials_enabled: true", RemoteConfigLog());
            Assert.Contains("num_boxes_to_bonus: 6", RemoteConfigLog());
            Assert.Empty(PopupTitles());
            Assert.Equal(1, interstitials);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ARewardedAdShowsItsLoadingPopupThenReportsTheRewardAndTheCloseToTheCaller() {
            Boot();
            var calls = new List<string>();

            GameLogic.AdsDisplayer.ShowRewarded("test", () => calls.Add("completed"), () => calls.Add("closed"), () => calls.Add("failed"));
            // The LOADING popup shows at once, before any frame runs.
            Assert.Equal(new[] { "LOADING" }, PopupTitles());
            Engine.Run(0.1f);

            // A finished ad reports the reward first and the close after it; failure is not
            // called.
            Assert.Equal(new[] { "completed", "closed" }, calls);
            Assert.Empty(PopupTitles());

            // Null close and failure callbacks are accepted; the ad still completes without
            // errors.
            GameLogic.AdsDisplayer.ShowRewarded("test", () => calls.Add("completed again"), null, null);
            Engine.Run(0.1f);
            Assert.Equal("completed again", calls.Last());
            Assert.Empty(PopupTitles());
            Assert.Empty(Errors);
        }

        [Fact]
        public void ARewardedAdWithoutInternetFailsToTheCallerWithTheFailurePopup() {
            Boot();
            var calls = new List<string>();
            // With no network the ad never loads: only the failure callback runs and the FAILURE
            // popup stays until dismissed.
            Engine.InternetReachability = NetworkReachability.NotReachable;

            GameLogic.AdsDisplayer.ShowRewarded("test", () => calls.Add("completed"), () => calls.Add("closed"), () => calls.Add("failed"));
            Engine.Run(0.1f);

            Assert.Equal(new[] { "failed" }, calls);
            Assert.Equal(new[] { "FAILURE" }, PopupTitles());
            Do("press OOH...");
            Assert.Empty(PopupTitles());
            Assert.Empty(Errors);
        }

        [Fact]
        public void ARewardedAdAskedForWhileItsPreloadIsStillLoadingPlaysOnceWithoutAFailure() {
            Boot();
            var calls = new List<string>();
            var failures = new List<string>();
            Action<string> onFailed = failures.Add;
            // On a phone the preload's ad arrives later: its loaded handler still waits on the shared rewarded ad.
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // These flags make the adverts object believe a rewarded preload is under way and not
            // yet loaded, and its preload-finished handler is hooked to the shared ad's loaded
            // event.
            var adverts = (Adverts)typeof(AdController).GetField("_adverts", flags).GetValue(AdController.Instance);
            typeof(Adverts).GetField("_isRewardedLoaded", flags).SetValue(adverts, false);
            typeof(Adverts).GetField("_isRewardedPreloading", flags).SetValue(adverts, true);
            typeof(Adverts).GetField("_rewardedPreloadingEventsAdded", flags).SetValue(adverts, true);
            RewardBasedVideoAd.Instance.OnAdLoaded += (EventHandler<EventArgs>)Delegate.CreateDelegate(typeof(EventHandler<EventArgs>), adverts, "OnRewardedPreloadingFinished");

            Adverts.OnRewardedFailedEvent += onFailed;
            GameLogic.AdsDisplayer.ShowRewarded("test", () => calls.Add("completed"), () => calls.Add("closed"), () => calls.Add("failed"));
            // The load finishes only after ShowRewarded asked for the ad, so the show has to wait
            // for the preload rather than fail or play twice.
            RewardBasedVideoAd.Instance.LoadAd(new AdRequest.Builder().Build(), "YOUR_REWARDED_AD_UNIT_ID");
            Engine.Run(0.1f);
            Adverts.OnRewardedFailedEvent -= onFailed;

            Assert.Equal(new[] { "completed", "closed" }, calls);
            Assert.Empty(failures);
            Assert.Empty(PopupTitles());
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnInterstitialOfAnotherUnitFailingToLoadLeavesTheShownOneToClose() {
            Boot();
            int finished = 0;
            Action onFinished = () => finished++;
            // A separate Adverts on the controller, preloading two interstitial units.
            var adverts = new Adverts("app", AdController.Instance);
            adverts.PreloadInterstitial("first");
            adverts.PreloadInterstitial("second");
            // The second unit's ad and its failed-to-load handler are fetched so the failure can
            // be raised by hand.
            var second = (InterstitialAd)typeof(Adverts).GetMethod("GetInterstitial", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adverts, new object[] { "second" });
            var secondFailed = (EventHandler<AdFailedToLoadEventArgs>)typeof(InterstitialAd).GetField("OnAdFailedToLoad", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(second);
            // Raised while the first unit's ad is open; the first must still finish exactly once.
            Action onOpened = () => secondFailed(second, new AdFailedToLoadEventArgs { Message = "No fill" });

            Adverts.OnInterstitialOpenedEvent += onOpened;
            Adverts.OnInterstitialFinishedEvent += onFinished;
            adverts.ShowInterstitial("first", () => { }, () => { }, null);
            Engine.Run(0.1f);
            Adverts.OnInterstitialOpenedEvent -= onOpened;
            Adverts.OnInterstitialFinishedEvent -= onFinished;

            Assert.Equal(1, finished);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ABannerAskedForBeforeAnyIsLoadedIsNotLeftHidden() {
            // No controller and no banner loaded yet; asking to show must not leave the banner
            // marked hidden.
            var adverts = new Adverts("app", null);

            adverts.ShowBannerAdvert("banner");

            Assert.False(adverts.IsBannerHidden());
        }

        [Fact]
        public void MergeTimeManagerRunsActionsAfterADelayRepeatedlyAndAtATime() {
            Boot();
            var ran = new List<string>();
            int repeats = 0;
            DateTime at = DateTime.Now.AddMilliseconds(300), ranAt = default;

            // At time scale 0 only the unscaled action runs within 1.2 seconds; the scaled one
            // runs once the scale is back to 1.
            Time.timeScale = 0f;
            MergeTimeManager.RunOnceAfter(1f, "scaled", MergeTimeManager.TimeMode.SCALED_TIME, () => ran.Add("scaled"));
            MergeTimeManager.RunOnceAfter(1f, "unscaled", MergeTimeManager.TimeMode.UNSCALED_TIME, () => ran.Add("unscaled"));
            Engine.Run(1.2f);
            Assert.Equal(new[] { "unscaled" }, ran);
            Time.timeScale = 1f;
            Engine.Run(1.2f);
            Assert.Equal(new[] { "unscaled", "scaled" }, ran);

            // First run after 1 s, then every 0.5 s: none by 0.9 s, one by 1.1 s, and by 2.1 s
            // runs at 1.5 and 2.0 make three.
            MergeTimeManager.RunRepeatlyAfter(1f, 0.5f, "repeat", MergeTimeManager.TimeMode.SCALED_TIME, () => repeats++);
            Engine.Run(0.9f);
            Assert.Equal(0, repeats);
            Engine.Run(0.2f);
            Assert.Equal(1, repeats);
            Engine.Run(1f);
            Assert.Equal(3, repeats);

            // A wall-clock time 300 ms after the test began; frames are spun until the action
            // runs, and it must not run early.
            MergeTimeManager.RunOnceAt(at, "at", MergeTimeManager.Precision.HIGH, () => ranAt = DateTime.Now);
            Assert.True(SpinWait.SpinUntil(() => { Engine.Frame(); return ranAt != default; }, TimeSpan.FromSeconds(10)));
            Assert.True(ranAt >= at);
            Assert.Empty(Errors);
        }

        [Fact]
        public void MergeTimeManagerRefusesAnIdInUseUntilItsActionHasRun() {
            Boot();
            var ran = new List<string>();

            MergeTimeManager.RunOnceAfter(1f, "id", MergeTimeManager.TimeMode.SCALED_TIME, () => ran.Add("first"));
            // Same id while the first is pending: refused with an error log, so second never runs.
            MergeTimeManager.RunOnceAfter(0.5f, "id", MergeTimeManager.TimeMode.UNSCALED_TIME, () => ran.Add("second"));
            Engine.Run(1.1f);
            // The first ran at 1 s, freeing the id, so this one is accepted and runs after 0.5 s.
            MergeTimeManager.RunOnceAfter(0.5f, "id", MergeTimeManager.TimeMode.SCALED_TIME, () => ran.Add("third"));
            Engine.Run(0.6f);
            int repeats = 0;
            MergeTimeManager.RunRepeatlyAfter(0.5f, 0.5f, "repeat", MergeTimeManager.TimeMode.SCALED_TIME, () => repeats++);
            Engine.Run(0.6f);
            // The repeating action keeps its id after running once, so this second registration is
            // refused; the first runs at 0.5 s and 1.0 s, giving 2.
            MergeTimeManager.RunRepeatlyAfter(0.5f, 0.5f, "repeat", MergeTimeManager.TimeMode.SCALED_TIME, () => repeats++);
            Engine.Run(0.8f);

            Assert.Equal(new[] { "first", "third" }, ran);
            Assert.Equal(2, repeats);
            Assert.Equal(new[] { "Coroutine with same id exist", "Coroutine with same id exist" }, Errors);
        }

        [Fact]
        public void MergeTimeManagerTimestampsAreSavedAndReadBackAfterARestart() {
            Boot();
            var stamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
            MergeTimeManager.SaveTimeStampForKey(stamp, "stamp");

            Restart();

            // The stamp comes back with its local kind; a key never saved reads as the default
            // DateTime.
            Assert.Equal(stamp, MergeTimeManager.GetTimeStampForKey("stamp"));
            Assert.Equal(DateTimeKind.Local, MergeTimeManager.GetTimeStampForKey("stamp").Kind);
            Assert.Equal(default(DateTime), MergeTimeManager.GetTimeStampForKey("never saved"));
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Switching TZ and clearing the cached zone data makes the conversion run under
            // another zone; the round trip must still give the same stamp, and the finally
            // restores the zone.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try {
                Assert.Equal(stamp, MergeTimeManager.GetDateFromTimestamp(MergeTimeManager.GetTimestamp(stamp)));
            }
            finally {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheGamesEventsReachGameAnalyticsThroughTheWrapper() {
            Boot();
            PlayTutorial();
            // At most 60 rounds of 3 seconds, collecting, closing any level-up popup and buying
            // the first tile once 50 gold is there, until the first fight's progression start is
            // logged.
            for (int i = 0; i < 60 && !GameAnalytics.Events.Contains("progression Start:FightLevel1"); i++) {
                Do("wait 3", "collect");
                if (IsActive("LevelUpCloseButton")) {
                    Do("press LevelUpCloseButton");
                }
                if (GameLogic.TilesBought == 0 && GameLogic.GoldAmount >= 50) {
                    Do("press BuyTileButton");
                }
            }

            var events = GameAnalytics.Events;
            // Tutorial design events must arrive in this order with these values.
            Assert.Equal(new[] { "design Tutorial:FirstBoxSpawn 0", "design Tutorial:TutorialTapToOpenChest 1", "design Tutorial:TutorialTapSecondChest 2",
                "design Tutorial:TutorialDragToMergePointerUp 3", "design Tutorial:MergAdvancedPopupClosed 4", "design Tutorial:SpamButtonForChests 5",
                "design Tutorial:TutorialReachedBuyTile 5", "design Tutorial:TutorialBoughtTile 7" }, events.Where(e => e.StartsWith("design Tutorial:")));
            Assert.Contains("progression Complete:Tutorial", events);
            Assert.Contains("design Merge:NewItemLevel 1", events);
            Assert.Contains("design Shop:TileBought 0", events);
            Assert.Contains("progression Start:FightLevel1", events);
            Assert.Empty(Errors);
        }
    }
}

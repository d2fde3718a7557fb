// The editor's data assets: worlds, fight levels, waves and enemies, gems and chests, player and ascend levels, upgrades, sounds.
using System.Globalization;
using System.Linq;
using Fight;
using Merge;
using UnityEngine;
using static MergeFight.Example.Wire;

namespace MergeFight.Example {
    public static class GameData {
        /// <summary>
        /// There are two worlds; the Enumerable.Range(0, 2) calls in Create build per-world data
        /// for exactly indices 0 and 1.
        /// </summary>
        static readonly string[] WorldNames = { "Green Meadows", "Burning Sands" };
        static readonly string[] GemNames = { "Quartz", "Amethyst", "Topaz", "Citrine", "Jade", "Garnet", "Opal", "Sapphire", "Ruby", "Emerald", "Diamond", "Starstone" };
        /// <summary>
        /// Parallel to GemNames, with twelve entries each, indexed by gem level; each step
        /// multiplies damage by about 2.3 to 2.5.
        /// </summary>
        static readonly double[] GemDamage = { 5, 12, 30, 70, 160, 370, 850, 2000, 4600, 10500, 24000, 55000 };
        static readonly float[] GemPrice = { 10, 30, 80, 200, 500, 1200, 3000, 7500, 18000, 45000, 110000, 270000 };

        public static WorldScriptable[] Worlds;
        public static MergeItemScriptable[] Gems;
        public static MergeItemScriptable BoxData, BonusData, OrderData, GiftData;
        public static PlayerLevelScriptable[] PlayerLevels;
        public static PlayerAscendLevelScriptable[] AscendLevels;
        public static AscendUpgradeScriptable[] Upgrades;
        /// <summary>
        /// Six costs; BoardScene sizes each camera data array to TileCosts.Length + 1 = 7.
        /// </summary>
        public static int[] TileCosts = { 50, 150, 400, 1000, 2500, 6000 };
        public static string[] Suffixes = { "K", "M", "B", "T", "Qa", "Qi" };
        static FightLevelScriptable[][] _fightLevels;
        static WorldAudioSet[] _audioSets;
        static Sprite[] _tileMain, _tileGrass;

        /// <summary>
        /// World indices here are 0-based (0 or 1), while asset names count from 1; any other index
        /// is out of range of these arrays.
        /// </summary>
        public static FightLevelScriptable[] FightLevels(int world) => _fightLevels[world];
        public static WorldAudioSet AudioSet(int world) => _audioSets[world];
        public static Sprite TileMainSprite(int world) => _tileMain[world];
        public static Sprite TileGrassSprite(int world) => _tileGrass[world];

        /// <summary>
        /// This reads FightPrefabs.DeathParticle and the per-gem and per-level prefabs, so
        /// FightPrefabs.Create runs first. BoardScene.Build in turn needs Gems, the chest data and
        /// TileCosts from here.
        /// </summary>
        public static void Create() {
            Worlds = Enumerable.Range(0, 2).Select(w => Asset<WorldScriptable>("World" + (w + 1), ("_SceneName", "World" + (w + 1)), ("_WorldName", WorldNames[w]))).ToArray();
            _fightLevels = Enumerable.Range(0, 2).Select(MakeFightLevels).ToArray();
            _audioSets = Enumerable.Range(0, 2).Select(MakeAudioSet).ToArray();
            _tileMain = Enumerable.Range(0, 2).Select(w => new Sprite("TileMain" + (w + 1))).ToArray();
            _tileGrass = Enumerable.Range(0, 2).Select(w => new Sprite("TileGrass" + (w + 1))).ToArray();
            // Gem i gets the i-th name, damage and price. Its merge experience runs from 5 + 5i to
            // 10 + 5i, so gem 0 gives 5 to 10 and gem 11 gives 60 to 65.
            Gems = Enumerable.Range(0, GemNames.Length).Select(i => Asset<MergeItemScriptable>("Gem" + i, ("_Icon", new Sprite("Gem" + i)), ("_ItemName", GemNames[i]),
                ("_Damage", GemDamage[i]), ("_AnimationName", "Attack0"), ("_WeaponPrefab", FightPrefabs.Weapon(i)),
                ("_ProjectilePrefab", FightPrefabs.Projectile(i)), ("_HitParticlePrefab", FightPrefabs.HitParticle(i)), ("_BasePrice", GemPrice[i]),
                ("_ExperienceForMergingMin", 5d + 5 * i), ("_ExperienceForMergingMax", 10d + 5 * i))).ToArray();
            BoxData = Chest("Chest");
            BonusData = Chest("BonusChest");
            OrderData = Chest("OrderChest");
            GiftData = Chest("GiftChest");
            // Each tuple is (whole experience required, gold, global damage mod); the d suffixes
            // in the first one make every element a tuple of doubles. Level i also gets 5 * i
            // ascend currency (0 up to 20) and the protagonist prefab for i.
            PlayerLevels = new[] { (0d, 0d, 1d), (40, 50, 1.1), (120, 150, 1.25), (300, 400, 1.5), (700, 1000, 2) }.Select((l, i) => Asset<PlayerLevelScriptable>("PlayerLevel" + i,
                ("_PlayerAppearance", FightPrefabs.Protagonist(i)), ("_WholeExperienceRequired", l.Item1), ("_GoldCurrency", l.Item2), ("_AscendCurrency", 5d * i), ("_GlobalDamageMod", l.Item3))).ToArray();
            // Tuples are (waves required, ascend currency): 2 waves for 10, 4 for 25 and 6 for 50.
            AscendLevels = new[] { (2d, 10d), (4, 25), (6, 50) }.Select((l, i) => Asset<PlayerAscendLevelScriptable>("AscendLevel" + i, ("_WaveRequired", l.Item1), ("_AscendCurrency", l.Item2))).ToArray();
            // Each value list becomes one level per value: four levels for every upgrade except
            // chest level, which has three.
            Upgrades = new[] {
                Upgrade(ProgressInfo.UPGRADE_DAMAGEMOD, "Damage", "x{0}", 1, 1.5, 2, 3),
                Upgrade(ProgressInfo.UPGRADE_CRITCHANCE, "Critical chance", "{0:P0}", 0.1, 0.15, 0.2, 0.3),
                Upgrade(ProgressInfo.UPGRADE_CRITDAMAGEMOD, "Critical damage", "x{0}", 2, 2.5, 3, 4),
                Upgrade(ProgressInfo.UPGRADE_MONEYALLMOD, "All gold", "x{0}", 1, 1.25, 1.5, 2),
                Upgrade(ProgressInfo.UPGRADE_MONEYINGAMEMOD, "Fight gold", "x{0}", 1, 1.25, 1.5, 2),
                Upgrade(ProgressInfo.UPGRADE_MONEYIDLEMOD, "Idle gold", "x{0}", 1, 1.5, 2, 3),
                Upgrade(ProgressInfo.UPGRADE_AUTOATTACKTIME, "Attack time", "{0}s", 1, 0.85, 0.7, 0.5),
                Upgrade(ProgressInfo.UPGRADE_BASEBOXITEM, "Chest level", "Lv {0}", 0, 1, 2),
            };
        }

        /// <summary>
        /// A chest asset reuses its name as both icon sprite and item name, and does zero damage.
        /// </summary>
        static MergeItemScriptable Chest(string name) => Asset<MergeItemScriptable>(name, ("_Icon", new Sprite(name)), ("_ItemName", name), ("_Damage", 0d));

        static FightLevelScriptable[] MakeFightLevels(int w) {
            // World 0 keeps the base numbers; world 1 multiplies enemy HP by 4 and gold by 3, so a
            // grunt's 30 HP becomes 120 and its 5 to 15 gold becomes 15 to 45.
            double hp = w == 0 ? 1 : 4, gold = w == 0 ? 1 : 3;
            // This local helper closes over w, so regular and boss prefabs come from this world.
            EnemyScriptable Enemy(string title, bool boss, float enemyHp, double goldMin, double goldMax, int coinsMin, int coinsMax, int box, int expMin, int expMax) =>
                Asset<EnemyScriptable>(title, ("_IsBoss", boss), ("_EnemyPrefab", boss ? FightPrefabs.Boss(w) : FightPrefabs.Enemy(w)), ("_EnemyDeathParticle", FightPrefabs.DeathParticle),
                    ("_Title", title), ("_EnemyHP", enemyHp), ("_LootGoldAmountMin", goldMin), ("_LootGoldAmountMax", goldMax), ("_LootGoldVisualCoinsAmountMin", coinsMin),
                    ("_LootGoldVisualCoinsAmountMax", coinsMax), ("_ChanceToDropBox", box), ("_ExpAmountMin", expMin), ("_ExpAmountMax", expMax));
            var grunt = Enemy(w == 0 ? "Goblin" : "Scorpion", false, (float)(30 * hp), 5 * gold, 15 * gold, 1, 4, 30, 4, 9);
            var brute = Enemy(w == 0 ? "Orc" : "Mummy", false, (float)(45 * hp), 8 * gold, 20 * gold, 2, 5, 40, 6, 12);
            var boss = Enemy(w == 0 ? "Goblin King" : "Sand Wyrm", true, (float)(150 * hp), 40 * gold, 80 * gold, 3, 7, 100, 15, 30);
            WaveScriptable.EnemyChance Chance(EnemyScriptable enemy, float percentage) => Set(new WaveScriptable.EnemyChance(), ("_EnemyScriptable", enemy), ("_Percentage", percentage));
            WaveScriptable.WaveEncounter Encounter(EnemyScriptable enemy, params WaveScriptable.EnemyChance[] chances) => Set(new WaveScriptable.WaveEncounter(), ("_ChancesForEnemies", chances), ("_DefaultEnemy", enemy));
            // Every wave has three encounters: a grunt, then a grunt with a 30 brute chance, then
            // either the boss or a brute with a 50 grunt chance.
            WaveScriptable Wave(string name, bool bossLast) => Asset<WaveScriptable>(name, ("_Encounters", new[] {
                Encounter(grunt), Encounter(grunt, Chance(brute, 30)), bossLast ? Encounter(boss) : Encounter(brute, Chance(grunt, 50)) }));
            // Each world has two levels, and each level has a boss-free first wave and a second
            // wave that ends in the boss.
            return Enumerable.Range(0, 2).Select(l => Asset<FightLevelScriptable>($"World{w + 1}Level{l + 1}",
                ("_WaveScriptables", new[] { Wave($"World{w + 1}Level{l + 1}Wave1", false), Wave($"World{w + 1}Level{l + 1}Wave2", true) }))).ToArray();
        }

        static WorldAudioSet MakeAudioSet(int w) {
            // Clip names carry the world, as in World2Merge1. Importance defaults to low; only
            // Merge3 and ErrorPopup are high.
            AudioClipScriptable Sound(string name, float seconds, SoundImportance importance = SoundImportance.low) =>
                Asset<AudioClipScriptable>(name, ("_AudioClips", new[] { new AudioClip($"World{w + 1}{name}", seconds) }), ("_SoundImportance", importance));
            return Asset<WorldAudioSet>("World" + (w + 1) + "Audio", ("_Music", Sound("Music", 120)), ("_MainButtonSound", Sound("MainButton", 0.2f)),
                ("_ChestOpen", Sound("ChestOpen", 0.6f)), ("_ShopGiftOpen", Sound("ShopGiftOpen", 0.8f)), ("_ButtonClick", Sound("ButtonClick", 0.1f)),
                ("_MergeSound", new[] { Sound("Merge1", 0.4f), Sound("Merge2", 0.4f), Sound("Merge3", 0.5f, SoundImportance.high) }),
                ("_NormalPopup", Sound("NormalPopup", 0.5f)), ("_ErrorPopup", Sound("ErrorPopup", 0.5f, SoundImportance.high)),
                ("_BuyGem", Sound("BuyGem", 0.5f)), ("_BuyTile", Sound("BuyTile", 0.5f)));
        }

        /// <summary>
        /// Level 0 costs nothing, and each later level costs 5 &lt;&lt; (i - 1): 5, 10, then 20.
        /// Labels are formatted with the invariant culture, so an attack time of 0.85 shows as
        /// 0.85s.
        /// </summary>
        static AscendUpgradeScriptable Upgrade(string prefsName, string showName, string label, params double[] values) =>
            Asset<AscendUpgradeScriptable>(prefsName, ("_UpgradePrefsName", prefsName), ("_UpgradeShowName", showName), ("_Levels", values.Select((v, i) =>
                Set(new AscendUpgradeLevelScriptable(), ("_UpgradeLevelShowName", string.Format(CultureInfo.InvariantCulture, label, v)), ("_AscendCurrencyCost", i == 0 ? 0 : 5 << (i - 1)), ("_CurrentValue", v))).ToArray()));
    }
}

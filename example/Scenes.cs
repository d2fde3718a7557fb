// The editor's saved scenes in build order: Boot (the kept game systems), one scene per world, and the blank scene between worlds.
using AudioLogic;
using Galnovia.LoadingManagement;
using UnityEngine;
using UnityEngine.UI;
using static MergeFight.Example.Wire;

namespace MergeFight.Example {
    public static class Scenes {
        public static void Register() {
            Engine.RegisterScene("Boot", Boot);
            Engine.RegisterScene("World1", () => World(0));
            Engine.RegisterScene("World2", () => World(1));
            Engine.RegisterScene("BlankScene", () => { });
        }

        public static void Start() {
            Register();
            Engine.LoadFirstScene();
        }

        static void Boot() {
            FightPrefabs.Create();
            BoardPrefabs.Create();
            UiPrefabs.Create();
            GameData.Create();
            Add<GameLogic>("GameLogic", null);
            Add<ProgressInfo>("ProgressInfo", null, ("_Worlds", GameData.Worlds), ("_PlayerLevels", GameData.PlayerLevels),
                ("_PlayerAscendLevels", GameData.AscendLevels), ("_AscendUpgradeScriptables", GameData.Upgrades));
            var audio = Obj("AudioManager");
            Add<AudioManager>(audio, ("_MusicSource", new[] { MusicSource("MusicSource1", audio), MusicSource("MusicSource2", audio) }));
            var firebase = Obj("Firebase");
            Add<FirebaseStartup>(firebase, ("_FirebaseRemoteConfig", Add<FirebaseRemoteConfig>(firebase)));
            Add<AdController>("AdController", null);
            Add<FabricManualInit>("FabricManualInit", null);
            var loading = Obj("LoadingManager");
            var screen = Obj("LoadingScreen", loading);
            Add<Canvas>(screen);
            Add<Text>("LoadingText", screen).text = "Loading...";
            Add<LoadingManager>(loading, ("_LoadingScreen", screen));
            Add<LoadCurrentWorld>("LoadCurrentWorld", null);
            Add<PhoneEventSystem>("EventSystem", null);
        }

        static AudioSource MusicSource(string name, GameObject parent) {
            var source = Add<AudioSource>(name, parent);
            source.loop = true;
            source.playOnAwake = false;
            source.volume = 0.45f;
            return source;
        }

        static void World(int world) {
            Add<WorldInfo>("WorldInfo", null, ("_MyWorld", GameData.Worlds[world]), ("_FightLevels", GameData.FightLevels(world)),
                ("_TileMainSprite", GameData.TileMainSprite(world)), ("_TileGrassSprite", GameData.TileGrassSprite(world)), ("_WorldAudioSet", GameData.AudioSet(world)));
            FightScene.Build(world);
            BoardScene.Build(world);
            UiScene.Build(world);
            Add<MergeTimeManager>("MergeTimeManager", null);
            Add<BackButtonLogic>("BackButtonLogic", null);
            Add<PhoneEventSystem>("EventSystem", null);
        }
    }
}

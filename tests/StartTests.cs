/*
 * Boots the example game and advances the engine in two 1.5-second steps, checking silence midway,
 * then the first world, starting HUD values, first music clip and an empty error list.
 */
using UnityEngine;
using Xunit;

namespace MergeFight.Tests {
    public class StartTests : GameTest {
        [Fact]
        public void BootLoadsTheFirstWorldWithItsHudAndMusicAfterTwoSeconds() {
            MergeFight.Example.Scenes.Start();
            Engine.Run(1.5f);
            var music = Engine.FindAll<AudioSource>().Find(s => s.name == "MusicSource1");
            // After 1.5 seconds of engine time, the music source found by name must still be
            // silent.
            Assert.False(music.isPlaying);

            Engine.Run(1.5f);

            Assert.Equal("World1", Engine.ActiveSceneName);
            Assert.Equal("0", Text("GoldText"));
            Assert.Equal("0", Text("DamageText"));
            Assert.Equal("1", Text("PlayerLevelText"));
            Assert.Equal("1", Text("StartLevelText"));
            Assert.Equal("0 / 2", Text("EncounterText"));
            Assert.True(music.isPlaying);
            Assert.Same(ProgressInfo.WorldInfo.Music.Clips[0], music.clip);
            Assert.Empty(Errors);
        }
    }
}

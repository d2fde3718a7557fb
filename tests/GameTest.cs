using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Merge;
using MergeFight.Example;
using UnityEngine;

namespace MergeFight.Tests {
    // Base of the tests that play the example's scenes: a fresh engine world and prefs file per test, the example's commands,
    // and the exceptions and errors the game logged.
    public abstract class GameTest : IDisposable {
        protected readonly List<string> Errors = new List<string>();
        readonly string _prefs = Path.Combine(Path.GetTempPath(), "mergefight-test-" + Guid.NewGuid().ToString("N") + ".txt");

        protected GameTest() {
            Engine.Reset();
            Engine.UsePrefsFile(_prefs);
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string condition, string stackTrace, LogType type) {
            if (type == LogType.Exception || type == LogType.Error) {
                Errors.Add(condition);
            }
        }

        protected void Boot(float seconds = 3f) {
            Scenes.Start();
            Engine.Run(seconds);
        }

        // Quits (prefs saved as at a phone's quit) and starts again from the same prefs file.
        protected void Restart(float seconds = 3f) {
            PlayerPrefs.Save();
            Engine.Reset();
            Engine.UsePrefsFile(_prefs);
            Application.logMessageReceived += OnLog;
            Boot(seconds);
        }

        protected static void Do(params string[] commands) {
            foreach (var command in commands) {
                Program.Command(command);
            }
        }

        // The first-run tutorial as a player plays it, up to the first fight.
        protected static void PlayTutorial() {
            Do("wait 1", "press TutorialFirstChestButton", "wait 1", "press TutorialSecondChestButton", "wait 1", "drag 1 1 1 2",
                "wait 2", "press AdvanceCloseButton", "wait 1");
            for (int i = 0; i < 6; i++) {
                Do("press TutorialFightButton");
            }
            Do("wait 2");
        }

        // The board's logic as the merge manager holds it.
        protected static MergeLogicCore Core =>
            (MergeLogicCore)typeof(MergeManager).GetField("_core", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameLogic.CurrentMergeManager);

        protected static T Find<T>() where T : Component {
            return Engine.FindAll<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
        }

        protected static bool IsActive(string objectName) {
            return Engine.FindAll<Transform>().Any(t => t.name == objectName && t.gameObject.activeInHierarchy);
        }

        protected static string Text(string objectName) {
            var text = Engine.FindAll<UnityEngine.UI.Text>().FirstOrDefault(t => t.name == objectName && t.gameObject.activeInHierarchy);
            if (text != null) {
                return text.text;
            }
            return Engine.FindAll<TMPro.TextMeshProUGUI>().FirstOrDefault(t => t.name == objectName && t.gameObject.activeInHierarchy)?.text;
        }

        public void Dispose() {
            Application.logMessageReceived -= OnLog;
            Engine.Reset();
            File.Delete(_prefs);
        }
    }
}

// The phone: boots the game, runs it at 60 fps and plays one command a line from standard input (DESIGN section 5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Fight;
using Merge;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MergeFight.Example {
    public static class Program {
        /// <summary>
        /// This reaches private and static members too, which the reflective reads of MergeManager
        /// and InGameUIManager fields rely on.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static int Main(string[] args) {
            string prefs = "playerprefs.txt", remoteConfig = null;
            // Only --prefs FILE and --remote-config FILE are accepted, in any order. An unknown
            // word, or a flag with no value after it, prints usage and exits with code 2.
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
                else if (args[i] == "--remote-config" && i + 1 < args.Length) remoteConfig = args[++i];
                else {
                    Console.Error.WriteLine("usage: dotnet run --project example [-- --prefs FILE] [--remote-config FILE]");
                    return 2;
                }
            }
            // The prefs file and the remote config file are set before Scenes.Start; without
            // --remote-config, FetchFile is set to null.
            Engine.UsePrefsFile(prefs);
            Firebase.RemoteConfig.FirebaseRemoteConfig.FetchFile = remoteConfig;
            Scenes.Start();
            string line;
            // Reads lines until quit is requested, standard input ends, or a command returns
            // false; prefs are then saved and 0 is returned.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null && Command(line)) { }
            PlayerPrefs.Save();
            return 0;
        }

        // Runs one command line; false once the phone should quit.
        public static bool Command(string line) {
            // Blank lines, and lines whose first word starts with #, do nothing and keep the loop
            // going.
            var words = Split(line);
            if (words.Count == 0 || words[0].StartsWith("#")) return true;
            try {
                switch (words[0]) {
                    case "wait": Engine.Run(Parse<float>(words, 1)); break;
                    case "call": Call(Parse<string>(words, 1), words.Skip(2).ToArray()); break;
                    case "press": Press(words.Skip(1).ToList()); break;
                    case "tap": Tap(Parse<int>(words, 1), Parse<int>(words, 2)); break;
                    case "drag": Drag(Parse<int>(words, 1), Parse<int>(words, 2), Parse<int>(words, 3), Parse<int>(words, 4)); break;
                    case "collect": Collect(); break;
                    case "key": Engine.PressKey(Parse<KeyCode>(words, 1)); Engine.Frame(); break;
                    case "pause": Engine.SendApplicationPause(true); break;
                    case "resume": Engine.SendApplicationPause(false); break;
                    case "screen": PrintScreen(); break;
                    case "quit": return false;
                    default: Console.WriteLine("? unknown command: " + line); break;
                }
            }
            catch (Exception e) {
                // Command errors print only their message. Any other exception also prints its
                // type, so bool "yes" gives "? FormatException: ...".
                Console.WriteLine("? " + (e is CommandException ? e.Message : e.GetType().Name + ": " + e.Message));
            }
            // Any command that leaves Engine.QuitRequested set also ends Main's loop.
            return !Engine.QuitRequested;
        }

        class CommandException : Exception {
            public CommandException(string message) : base(message) { }
        }

        /// <summary>
        /// Splits on whitespace. A double quote opens a word that runs to the next quote or to the
        /// line end, so press "Play Now" 2 gives press, Play Now and 2. A quote inside an unquoted
        /// word is kept as part of that word.
        /// </summary>
        static List<string> Split(string line) {
            var words = new List<string>();
            for (int i = 0; i < line.Length;) {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                int end;
                if (line[i] == '"') {
                    end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    words.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                    continue;
                }
                for (end = i; end < line.Length && !char.IsWhiteSpace(line[end]); end++) { }
                words.Add(line.Substring(i, end - i));
                i = end;
            }
            return words;
        }

        /// <summary>
        /// words[0] always exists here because Command skips empty lines; index counts argument
        /// positions, so "missing argument 1 of tap" names tap's first argument.
        /// </summary>
        static T Parse<T>(List<string> words, int index) {
            if (index >= words.Count) throw new CommandException("missing argument " + index + " of " + words[0]);
            return (T)ConvertArg(words[index], typeof(T));
        }

        /// <summary>
        /// Enums parse ignoring case. bool accepts 1 or whatever bool.Parse accepts, so 0 throws.
        /// Other types go through Convert.ChangeType with the invariant culture, so decimals need a
        /// dot.
        /// </summary>
        static object ConvertArg(string text, Type type) {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return text == "1" || bool.Parse(text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        // call <Type>.<Method> [args]: the handler on the first active object of that type (or a static one).
        static void Call(string target, string[] args) {
            // The last dot splits type from method, so Fight.FightManager.X looks up type
            // Fight.FightManager; a leading dot or no dot at all is rejected.
            int dot = target.LastIndexOf('.');
            if (dot <= 0) throw new CommandException("call needs <Type>.<Method>");
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            var type = FindType(typeName) ?? throw new CommandException("no type " + typeName);
            // Takes the first method by that name, in reflection order, that is not generic and
            // takes at least as many parameters as there are arguments, with all the rest
            // optional. Overloads are not ranked in any other way.
            var method = type.GetMethods(Members).FirstOrDefault(m => m.Name == methodName && !m.IsGenericMethodDefinition
                && args.Length <= m.GetParameters().Length && m.GetParameters().Skip(args.Length).All(p => p.IsOptional))
                ?? throw new CommandException("no method " + methodName + " with " + args.Length + " arguments on " + type.Name);
            object instance = null;
            if (!method.IsStatic) {
                // Instance methods run on the first active component of the type that
                // Engine.FindAll returns.
                instance = All(type).FirstOrDefault(c => Active(c)) ?? throw new CommandException("no active " + type.Name);
            }
            var parameters = method.GetParameters();
            // Given arguments are converted to each parameter's type; missing trailing ones take
            // their default values.
            var values = parameters.Select((p, i) => i < args.Length ? ConvertArg(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            object result = null;
            // The reflection wrapper is peeled off, so the handler's own exception type and
            // message are what Command prints.
            Deliver(() => {
                try {
                    result = method.Invoke(instance, values);
                }
                catch (TargetInvocationException e) {
                    throw e.InnerException;
                }
            });
            if (method.ReturnType != typeof(void)) Console.WriteLine("= " + Format(result));
        }

        /// <summary>
        /// null and destroyed Unity objects print null, and other Unity objects print their name.
        /// Primitives, enums, strings, decimals and dates print their invariant text. Anything else
        /// prints its public non-indexed properties as {Name=value, ...}, with Name=? for a getter
        /// that throws.
        /// </summary>
        static string Format(object value) {
            if (value == null) return "null";
            if (value is UnityEngine.Object o) return o ? o.name : "null";
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is DateTime) return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            return "{" + string.Join(", ", type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => { try { return p.Name + "=" + System.Convert.ToString(p.GetValue(value), CultureInfo.InvariantCulture); } catch (Exception) { return p.Name + "=?"; } })) + "}";
        }

        // Hands a UI event to the scene's event system and runs frames until its Update has delivered it.
        static void Deliver(Action action) {
            PhoneEventSystem.Pending.Clear();
            PhoneEventSystem.Pending.Enqueue(action);
            // Update dequeues before running the action, so the count is already 0 once delivery
            // starts. After 60 frames (one second at 60 fps) with no Update, the action is dropped
            // unrun and the command fails.
            for (int i = 0; i < 60 && PhoneEventSystem.Pending.Count > 0; i++) Engine.Frame();
            if (PhoneEventSystem.Pending.Count > 0) {
                PhoneEventSystem.Pending.Clear();
                throw new CommandException("no event system in the scene");
            }
        }

        static Type FindType(string name) {
            // Searches the game, Unity and this assembly, matching either the full or the simple
            // name; if two types share a simple name, the first hit wins.
            var assemblies = new[] { typeof(GameLogic).Assembly, typeof(GameObject).Assembly, typeof(Program).Assembly };
            return assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);
        }

        static IEnumerable<Component> All(Type type) {
            var findAll = typeof(Engine).GetMethod(nameof(Engine.FindAll)).MakeGenericMethod(type);
            return ((System.Collections.IEnumerable)findAll.Invoke(null, null)).Cast<Component>();
        }

        /// <summary>
        /// The object must be active in the hierarchy, and a Behaviour must also be enabled; other
        /// components, such as a Transform, need only the active object.
        /// </summary>
        static bool Active(Component c) => c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        // press <object name> [n]: the first (or n-th) active Button on an object of that name, else the one labelled so.
        static void Press(List<string> words) {
            int n = 1;
            // A trailing integer counts as an index only when other words come before it, so press
            // Buy 2 picks the second Buy button while press 2 looks for a button named 2.
            if (words.Count > 1 && int.TryParse(words[words.Count - 1], out var index)) {
                n = index;
                words.RemoveAt(words.Count - 1);
            }
            var name = string.Join(" ", words);
            var buttons = Engine.FindAll<Button>().Where(Active).ToList();
            var named = buttons.Where(b => b.gameObject.name == name).ToList();
            // The object name is tried first; button labels are compared only if no active button
            // has that name.
            if (named.Count == 0) named = buttons.Where(b => Label(b) == name).ToList();
            if (n < 1 || n > named.Count) throw new CommandException(named.Count == 0 ? "no active button " + name : "only " + named.Count + " active buttons " + name);
            var button = named[n - 1];
            if (!button.interactable) throw new CommandException("button " + name + " is not interactable");
            Deliver(() => button.onClick.Invoke());
        }

        /// <summary>
        /// The label is the text of the first active Text under the button, or else of the first
        /// such TextMeshProUGUI, or null when it has neither.
        /// </summary>
        static string Label(Button button) =>
            Engine.FindAll<Text>().Where(t => Active(t) && Inside(t.transform, button.transform)).Select(t => t.text)
                .Concat(Engine.FindAll<TextMeshProUGUI>().Where(t => Active(t) && Inside(t.transform, button.transform)).Select(t => t.text)).FirstOrDefault();

        // The finger: a touch (with the mouse that Unity simulates from it) held for the given frames.
        static void Finger(Vector3 point, TouchPhase phase, int frames = 1) {
            for (int i = 0; i < frames; i++) {
                // Each frame sets both the touch and the mouse; the mouse button counts as held in
                // every phase except Ended and Canceled.
                Engine.SetTouches(new Touch { position = point, phase = phase });
                Engine.SetMouse(point, phase != TouchPhase.Ended && phase != TouchPhase.Canceled);
                Engine.Frame();
            }
        }

        static Vector3 CellPoint(int row, int column) {
            var manager = GameLogic.CurrentMergeManager ?? throw new CommandException("no merge board");
            // Reads MergeManager's private tiles grid; the row and column must be in range and
            // hold a tile, or the command fails.
            var tiles = (MergeGameTile[,])typeof(MergeManager).GetField("tiles", Members).GetValue(manager);
            if (tiles == null || row < 0 || column < 0 || row >= tiles.GetLength(0) || column >= tiles.GetLength(1) || tiles[row, column] == null)
                throw new CommandException("no tile at " + row + " " + column);
            var point = manager.MainMergeCameraController.MainCamera.WorldToScreenPoint(tiles[row, column].tile.transform.position);
            return new Vector3(point.x, point.y, 0);
        }

        /// <summary>
        /// A tap is one Began frame and one Ended frame at the tile's screen point.
        /// </summary>
        static void Tap(int row, int column) {
            var point = CellPoint(row, column);
            Finger(point, TouchPhase.Began);
            Finger(point, TouchPhase.Ended);
        }

        // A press held past the drag threshold, a move to the target cell, a short hold and the release. While the
        // tutorial's drag-to-merge overlay is up, the finger lands on that overlay, which gets the pointer down and up.
        static void Drag(int fromRow, int fromColumn, int toRow, int toColumn) {
            Vector3 from = CellPoint(fromRow, fromColumn), to = CellPoint(toRow, toColumn);
            var ui = GameLogic.CurrentInGameUI;
            // The overlay is InGameUIManager's private _DragToMerge animator; whether it is up is
            // decided once, before the finger moves.
            var overlay = ui == null ? null : typeof(InGameUIManager).GetField("_DragToMerge", Members)?.GetValue(ui) as Animator;
            bool onOverlay = overlay != null && overlay.gameObject.activeInHierarchy;
            Finger(from, TouchPhase.Began);
            if (onOverlay) Deliver(ui.Evt_TutorialDragToMergePointerDown);
            // The finger runs 1 frame down, 8 held, 15 moving, 5 held and 1 up, 30 in all, plus
            // any frames the overlay deliveries take. The 15th move step uses i / 15 = 1 and lands
            // exactly on the target.
            Finger(from, TouchPhase.Stationary, 8);
            for (int i = 1; i <= 15; i++) Finger(Vector3.Lerp(from, to, i / 15f), TouchPhase.Moved);
            Finger(to, TouchPhase.Stationary, 5);
            if (onOverlay) Deliver(() => ui.Evt_TutorialDragToMergePointerUp());
            Finger(to, TouchPhase.Ended);
        }

        // collect: a finger held over each coin of the fight, one frame each.
        static void Collect() {
            var fight = GameLogic.CurrentFightManager ?? throw new CommandException("no fight");
            var camera = fight.MainFightCameraController.MainCamera;
            var point = Vector3.zero;
            // The coin list is copied first and each coin is rechecked, since a coin found at the
            // start may be destroyed or inactive by the time its turn comes.
            foreach (var coin in Engine.FindAll<FightDroppedCoin>().Where(Active).ToList()) {
                if (!coin || !Active(coin)) continue;
                var p = camera.WorldToScreenPoint(coin.transform.position);
                point = new Vector3(p.x, p.y, 0);
                // The mouse stays held as it jumps from coin to coin, one frame each; only the
                // mouse is set, not a touch.
                Engine.SetMouse(point, true);
                Engine.Frame();
            }
            // Releases at the last coin, or at the screen origin when there were no coins.
            Engine.SetMouse(point, false);
            Engine.Frame();
        }

        static void PrintScreen() {
            Console.WriteLine("--- screen ---");
            var texts = Engine.FindAll<Text>().Where(Active).Select(t => (c: (Component)t, text: t.text))
                .Concat(Engine.FindAll<TextMeshProUGUI>().Where(Active).Select(t => (c: (Component)t, text: t.text)))
                .OrderBy(t => t.c.GetInstanceID());
            // Newlines are printed as a backslash and n, so each text stays on one output line.
            foreach (var (c, text) in texts) Console.WriteLine("text " + c.gameObject.name + ": " + (text ?? "").Replace("\n", "\\n"));
            // Every active MonoBehaviour whose type name ends in Popup is listed with its title.
            foreach (var popup in Engine.FindAll<MonoBehaviour>().Where(m => m.GetType().Name.EndsWith("Popup") && Active(m)))
                Console.WriteLine("popup " + popup.GetType().Name + " " + popup.gameObject.name + ": " + Title(popup));
            var ui = GameLogic.CurrentInGameUI;
            if (ui != null && ui.IsShopOpen) Console.WriteLine("shop open");
            if (Engine.FindAll<AscendCurrencyShop>().Any(Active)) Console.WriteLine("ascend shop open");
            var manager = GameLogic.CurrentMergeManager;
            // The board comes from MergeManager's private _core. EMPTY cells count as free, NONE
            // cells are neither counted nor listed, and every other cell is printed with its type
            // and item level.
            var core = manager == null ? null : typeof(MergeManager).GetField("_core", Members).GetValue(manager) as MergeLogicCore;
            if (core != null) {
                var cells = new List<string>();
                int free = 0;
                for (int r = 0; r < core.NumRows; r++) {
                    for (int c = 0; c < core.NumColumns; c++) {
                        var cell = core.GetMergeCellVOAt(r, c);
                        if (cell.type == MergeCellType.EMPTY) free++;
                        else if (cell.type != MergeCellType.NONE) cells.Add("gem " + r + " " + c + " " + cell.type + " " + cell.itemLevel);
                    }
                }
                Console.WriteLine("board " + core.NumRows + "x" + core.NumColumns + ", " + free + " free");
                foreach (var cell in cells) Console.WriteLine(cell);
            }
            Console.WriteLine("---");
        }

        /// <summary>
        /// Candidate texts come from the Text and TextMeshProUGUI fields of the popup's class and
        /// its bases up to MonoBehaviour; DeclaredOnly reads each level's fields once.
        /// </summary>
        static string Title(MonoBehaviour popup) {
            var fields = new List<(string name, string text)>();
            for (var t = popup.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var value = f.GetValue(popup);
                    if (value is Text text && text) fields.Add((f.Name, text.text));
                    else if (value is TextMeshProUGUI tmp && tmp) fields.Add((f.Name, tmp.text));
                }
            }
            var inside = Engine.FindAll<Text>().Where(t => Active(t) && Inside(t.transform, popup.transform)).Select(t => (name: t.gameObject.name, text: t.text))
                .Concat(Engine.FindAll<TextMeshProUGUI>().Where(t => Active(t) && Inside(t.transform, popup.transform)).Select(t => (name: t.gameObject.name, text: t.text)));
            bool IsTitle((string name, string text) f) => f.name.IndexOf("title", StringComparison.OrdinalIgnoreCase) >= 0;
            // Preference order: a field whose name contains "title" in any case, then an active
            // text object under the popup named that way, then any field. Empty texts are skipped,
            // and if none remains the result is an empty string.
            var title = fields.Where(IsTitle).Concat(inside.Where(IsTitle)).Concat(fields).Where(f => !string.IsNullOrEmpty(f.text)).FirstOrDefault();
            return (title.text ?? "").Replace("\n", "\\n");
        }

        /// <summary>
        /// Walks up the parents; root itself counts as inside.
        /// </summary>
        static bool Inside(Transform t, Transform root) {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }
    }

    // The scene's event system: delivers the phone's presses to UI handlers in its Update, inside a frame, as Unity's does.
    public class PhoneEventSystem : MonoBehaviour {
        /// <summary>
        /// Shared by every PhoneEventSystem; Program.Deliver fills it and waits for it to empty.
        /// </summary>
        internal static readonly Queue<Action> Pending = new Queue<Action>();

        /// <summary>
        /// Drains the whole queue, including any actions enqueued while draining.
        /// </summary>
        void Update() {
            while (Pending.Count > 0) Pending.Dequeue()();
        }
    }
}

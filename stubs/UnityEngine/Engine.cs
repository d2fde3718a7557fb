// Stand-in only: the engine loop and world that Unity's player runs, and the one API the host and tests drive it with
// (scenes, frames, input, prefabs, reset). Messages, coroutines, invokes, clip events and destroys are scheduled here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        class InvokeCall { public MonoBehaviour target; public string method; public double due; }
        class ClipCall { public Animator animator; public double due; public bool unscaled; public string message; }
        class DestroyCall { public Object target; public double due; }

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Component> _components = new List<Component>();
        static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
        static readonly Queue<KeyValuePair<int, AsyncOperation>> _loads = new Queue<KeyValuePair<int, AsyncOperation>>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeCall> _invokes = new List<InvokeCall>();
        static readonly List<ClipCall> _clips = new List<ClipCall>();
        static readonly List<DestroyCall> _destroys = new List<DestroyCall>();
        static readonly List<ScriptableObject> _quietAssets = new List<ScriptableObject>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int _quiet;
        static int _prefab;
        static int _frame;

        public static event Action OnReset;
        public static bool QuitRequested { get; internal set; }
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string DeviceModel { get => SystemInfo._deviceModel; set => SystemInfo._deviceModel = value; }
        public static string ActiveSceneName { get; private set; }

        internal static bool Quiet => _quiet > 0;
        internal static bool MakingPrefab => _prefab > 0;

        public static void RegisterScene(string name, Action build) {
            _scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static void LoadFirstScene() {
            Build(0);
        }

        public static void Frame(float dt = 1f / 60f) {
            _frame++;
            if (_loads.Count > 0) {
                var load = _loads.Dequeue();
                LoadNow(load.Key, load.Value);
            }
            Time.Advance(dt);
            var snapshot = _components.ToArray();
            foreach (var c in snapshot) {
                if (c is Behaviour b && !b._started && Running(b) && !Doomed(b)) {
                    b._started = true;
                    Send(b, "Start");
                }
            }
            // Only Start and Update are sent each frame; unlike Unity's player, FixedUpdate,
            // LateUpdate and OnGUI are never called on any behaviour.
            foreach (var c in snapshot) {
                if (c is Behaviour b && b._started && Running(b)) {
                    Send(b, "Update");
                }
            }
            RunInvokes();
            RunCoroutines();
            RunClips();
            RunDestroys();
            _objects.RemoveAll(go => go._destroyed);
            _components.RemoveAll(c => c._destroyed);
            Input.EndFrame();
        }

        static bool Doomed(Behaviour b) {
            for (Transform t = b._gameObject._transform; t != null; t = t._parent) {
                if (t._gameObject._doomed) {
                    return true;
                }
            }
            return b._doomed;
        }

        public static void Run(float seconds) {
            // Time always moves in fixed 1/60 s steps here, unlike a player's variable frame time;
            // Run(0.5) gives Ceiling(30 - 0.0001) = 30 frames, and the small subtraction keeps a
            // float product such as 30.000001 from adding a 31st frame.
            int frames = (int)Math.Ceiling(seconds * 60.0 - 1e-4);
            for (int i = 0; i < frames; i++) {
                Frame(1f / 60f);
            }
        }

        public static void SetTouches(params Touch[] touches) {
            Input._touches = touches ?? new Touch[0];
        }

        public static void SetMouse(Vector3 position, bool fire1Held) {
            Input._mousePosition = position;
            Input._fire1 = fire1Held;
        }

        public static void PressKey(KeyCode key) {
            Input._keysDown.Add(key);
        }

        public static void SetScreen(int width, int height, float dpi) {
            Screen._width = width;
            Screen._height = height;
            Screen._dpi = dpi;
        }

        public static void SendApplicationPause(bool paused) {
            foreach (var c in _components.ToArray()) {
                if (c is MonoBehaviour b && !b._destroyed && !b._gameObject._asset && b._gameObject.activeInHierarchy) {
                    Send(b, "OnApplicationPause", paused);
                }
            }
        }

        public static GameObject MakePrefab(string name, Action<GameObject> fill) {
            _prefab++;
            _quiet++;
            try {
                var root = new GameObject(name);
                fill(root);
                return root;
            }
            finally {
                _quiet--;
                _prefab--;
                if (_quiet == 0) {
                    FlushQuietAssets();
                }
            }
        }

        public static void UsePrefsFile(string path) => PlayerPrefs.UseFile(path);

        public static List<T> FindAll<T>() where T : Component {
            var result = new List<T>();
            foreach (var c in _components) {
                if (c is T t && !c._destroyed && !c._gameObject._destroyed && !c._gameObject._asset) {
                    result.Add(t);
                }
            }
            return result;
        }

        public static void Reset() {
            foreach (var go in _objects) {
                go._destroyed = true;
            }
            foreach (var c in _components) {
                c._destroyed = true;
            }
            _objects.Clear();
            _components.Clear();
            _scenes.Clear();
            _loads.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _clips.Clear();
            _destroys.Clear();
            _quietAssets.Clear();
            _quiet = 0;
            _prefab = 0;
            _frame = 0;
            ActiveSceneName = null;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Screen.Reset();
            SystemInfo._deviceModel = SystemInfo.DefaultModel;
            QuitRequested = false;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.UseFile(null);
            OnReset?.Invoke();
        }

        internal static void AddObject(GameObject go) => _objects.Add(go);

        internal static void AddComponent(Component c) => _components.Add(c);

        internal static T FindObjectOfType<T>() where T : Object {
            foreach (var go in _objects) {
                if (!go._destroyed && !go._asset && go.activeInHierarchy) {
                    var found = go.GetComponent<T>();
                    if (found != null) {
                        return found;
                    }
                }
            }
            return null;
        }

        internal static void QueueLoad(int index, AsyncOperation op) {
            if (index >= _scenes.Count) {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
            }
            if (index < 0 || index >= _scenes.Count) {
                return;
            }
            _loads.Enqueue(new KeyValuePair<int, AsyncOperation>(index, op));
        }

        internal static int SceneIndex(string name) {
            int index = _scenes.FindIndex(s => s.Key == name);
            if (index < 0) {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            }
            return index;
        }

        static void LoadNow(int index, AsyncOperation op) {
            foreach (var go in _objects.ToArray()) {
                if (!go._destroyed && !go._asset && go._transform._parent == null && !go._keep) {
                    DestroyNow(go);
                }
            }
            Build(index);
            if (op != null) {
                op._done = true;
            }
        }

        static void Build(int index) {
            ActiveSceneName = _scenes[index].Key;
            _quiet++;
            try {
                _scenes[index].Value();
            }
            finally {
                _quiet--;
            }
            if (_quiet == 0) {
                FlushQuietAssets();
                foreach (var go in _objects.ToArray()) {
                    if (go._destroyed || go._asset) {
                        continue;
                    }
                    foreach (var c in go._components.ToArray()) {
                        if (!go.activeInHierarchy) {
                            break;
                        }
                        if (c is Behaviour b && !b._destroyed) {
                            Wake(b);
                        }
                    }
                }
            }
        }

        internal static void CreatedAsset(ScriptableObject asset) {
            if (Quiet) {
                // Unlike Unity, where ScriptableObject.CreateInstance sends Awake and OnEnable at
                // once, an asset made while a scene or prefab is being built gets both only when
                // FlushQuietAssets runs after the outermost build ends.
                _quietAssets.Add(asset);
            }
            else {
                Send(asset, "Awake");
                Send(asset, "OnEnable");
            }
        }

        static void FlushQuietAssets() {
            var assets = _quietAssets.ToArray();
            _quietAssets.Clear();
            foreach (var asset in assets) {
                CreatedAsset(asset);
            }
        }

        // Messages

        internal static MethodInfo FindMethod(Type type, string name, int argCount) {
            var key = (type, name, argCount);
            if (_methods.TryGetValue(key, out var found)) {
                return found;
            }
            for (var t = type; t != null && found == null; t = t.BaseType) {
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount) {
                        found = m;
                        break;
                    }
                }
            }
            _methods[key] = found;
            return found;
        }

        internal static void Send(Object target, string message, params object[] args) {
            var m = FindMethod(target.GetType(), message, args.Length);
            if (m != null) {
                Call(m, target, args);
            }
        }

        internal static void Call(MethodInfo m, object target, object[] args) {
            try {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }

        static bool Running(Behaviour b) {
            return !b._destroyed && !b._gameObject._asset && b._enabledCalled && b._enabled && b._gameObject.activeInHierarchy;
        }

        internal static void Wake(Behaviour b) {
            if (!b._awoken) {
                b._awoken = true;
                Send(b, "Awake");
            }
            if (b._enabled && !b._enabledCalled && !b._destroyed && b._gameObject.activeInHierarchy) {
                b._enabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b) {
            if (b._enabledCalled) {
                b._enabledCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active) {
            if (go._asset) {
                return;
            }
            if (!active) {
                DeactivateTree(go);
            }
            else if (!Quiet) {
                ActivateTree(go);
            }
        }

        internal static void ActivateTree(GameObject go) {
            foreach (var c in go._components.ToArray()) {
                if (!go.activeInHierarchy) {
                    return;
                }
                if (c is Behaviour b && !b._destroyed) {
                    Wake(b);
                }
            }
            foreach (var child in go._transform._children.ToArray()) {
                if (child._gameObject._activeSelf && go.activeInHierarchy) {
                    ActivateTree(child._gameObject);
                }
            }
        }

        static void DeactivateTree(GameObject go) {
            foreach (var c in go._components.ToArray()) {
                if (c is Behaviour b) {
                    StopCoroutines(b);
                    if (b is Animator a) {
                        DropClips(a);
                    }
                    if (!Quiet) {
                        Disable(b);
                    }
                }
            }
            foreach (var child in go._transform._children.ToArray()) {
                if (child._gameObject._activeSelf) {
                    DeactivateTree(child._gameObject);
                }
            }
        }

        // Destroy

        internal static void ScheduleDestroy(Object obj, float t) {
            if ((object)obj != null) {
                _destroys.Add(new DestroyCall { target = obj, due = Time._time + t });
                obj._doomed |= t <= 0;
            }
        }

        internal static void DestroyNow(Object obj) {
            if (obj._destroyed) {
                return;
            }
            if (obj is GameObject go) {
                go._transform.Attach(null);
                DestroyTree(go);
            }
            else if (obj is Transform) {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            }
            else if (obj is Component c) {
                DestroyComponent(c);
                c._gameObject._components.Remove(c);
            }
            else {
                obj._destroyed = true;
            }
        }

        static void DestroyTree(GameObject go) {
            foreach (var child in go._transform._children.ToArray()) {
                DestroyTree(child._gameObject);
            }
            foreach (var c in go._components.ToArray()) {
                DestroyComponent(c);
            }
            go._destroyed = true;
        }

        static void DestroyComponent(Component c) {
            if (c._destroyed) {
                return;
            }
            if (c is Behaviour b) {
                StopCoroutines(b);
                _invokes.RemoveAll(i => ReferenceEquals(i.target, b));
                if (b is Animator a) {
                    DropClips(a);
                }
                Disable(b);
                if (b._awoken) {
                    Send(b, "OnDestroy");
                }
            }
            c._destroyed = true;
        }

        static void RunDestroys() {
            var due = _destroys.FindAll(d => d.due <= Time._time);
            _destroys.RemoveAll(d => d.due <= Time._time);
            foreach (var d in due) {
                DestroyNow(d.target);
            }
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, System.Collections.IEnumerator routine) {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            if (owner._gameObject._asset || !owner._gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Behaviour owner, System.Collections.IEnumerator routine = null) {
            foreach (var c in _coroutines) {
                if (ReferenceEquals(c._owner, owner) && (routine == null || ReferenceEquals(c._routine, routine))) {
                    c._done = true;
                }
            }
        }

        static void Step(Coroutine c) {
            c._stepFrame = _frame;
            bool more;
            try {
                more = c._routine.MoveNext();
            }
            catch (Exception e) {
                Debug.LogException(e);
                more = false;
            }
            if (c._done) {
                return;
            }
            if (!more) {
                c._done = true;
                return;
            }
            c._wait = c._routine.Current;
            if (c._wait is WaitForSeconds w) {
                c._until = Time._time + w._seconds;
            }
            else if (c._wait is WaitForSecondsRealtime r) {
                c._until = Time._unscaledTime + r._seconds;
            }
        }

        static bool Ready(Coroutine c) {
            switch (c._wait) {
                case WaitForSeconds _:
                    return Time._time >= c._until;
                case WaitForSecondsRealtime _:
                    return Time._unscaledTime >= c._until;
                case Coroutine other:
                    return other._done;
                case WaitUntil until:
                    try {
                        return until._predicate();
                    }
                    catch (Exception e) {
                        Debug.LogException(e);
                        c._done = true;
                        return false;
                    }
                // Any other yielded value, such as an AsyncOperation, resumes the coroutine on the
                // next frame's pass, whereas Unity would wait for the operation to finish.
                default:
                    return true;
            }
        }

        static void RunCoroutines() {
            foreach (var c in _coroutines.ToArray()) {
                if (c._done || c._stepFrame == _frame) {
                    continue;
                }
                if (c._owner._destroyed) {
                    c._done = true;
                }
                else if (Ready(c) && !c._done) {
                    Step(c);
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }

        // Invoke

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float seconds) {
            if (FindMethod(target.GetType(), method, 0) == null) {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            _invokes.Add(new InvokeCall { target = target, method = method, due = Time._time + seconds });
        }

        static void RunInvokes() {
            var due = _invokes.Where(i => i.due <= Time._time).OrderBy(i => i.due).ToList();
            _invokes.RemoveAll(i => i.due <= Time._time);
            foreach (var i in due) {
                if (!i.target._destroyed) {
                    Call(FindMethod(i.target.GetType(), i.method, 0), i.target, null);
                }
            }
        }

        // Animator clips

        internal static void ScheduleClip(Animator animator, float seconds, bool unscaled, string message) {
            double now = unscaled ? Time._unscaledTime : Time._time;
            _clips.Add(new ClipCall { animator = animator, due = now + seconds, unscaled = unscaled, message = message });
        }

        internal static void AdvanceClips(Animator animator, float seconds) {
            foreach (var c in _clips) {
                if (ReferenceEquals(c.animator, animator)) {
                    c.due -= seconds;
                }
            }
        }

        internal static void DropClips(Animator animator) {
            _clips.RemoveAll(c => ReferenceEquals(c.animator, animator));
        }

        static void RunClips() {
            Predicate<ClipCall> isDue = c => (c.unscaled ? Time._unscaledTime : Time._time) >= c.due;
            var due = _clips.FindAll(isDue).OrderBy(c => c.due).ToList();
            _clips.RemoveAll(isDue);
            foreach (var c in due) {
                var a = c.animator;
                if (a._destroyed || !a._enabled || !a._gameObject.activeInHierarchy) {
                    continue;
                }
                if (c.message == null) {
                    a._gameObject.SetActive(false);
                }
                else {
                    a._gameObject.SendMessage(c.message);
                }
            }
        }
    }
}

// Stand-in for UnityEngine.Time: the clocks the engine loop advances each frame.
namespace UnityEngine {
    public static class Time {
        internal static double _time;
        internal static double _unscaledTime;
        static float _deltaTime;
        static float _unscaledDeltaTime;

        public static float timeScale { get; set; } = 1f;

        public static float deltaTime => _deltaTime;

        public static float unscaledDeltaTime => _unscaledDeltaTime;

        public static float time => (float)_time;

        public static float unscaledTime => (float)_unscaledTime;

        /// <summary>
        /// No upper bound is put on dt, unlike Unity, which caps deltaTime at
        /// Time.maximumDeltaTime.
        /// </summary>
        internal static void Advance(float dt) {
            _unscaledDeltaTime = dt;
            _deltaTime = dt * timeScale;
            _unscaledTime += dt;
            _time += _deltaTime;
        }

        internal static void Reset() {
            _time = _unscaledTime = 0;
            _deltaTime = _unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }
}

// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode: the host feeds touches, mouse and keys through Engine;
// touches and key presses last one frame.
using System.Collections.Generic;

namespace UnityEngine {
    public enum TouchPhase {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode {
        None = 0,
        Escape = 27
    }

    public struct Touch {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        internal static Touch[] _touches = new Touch[0];
        internal static Vector3 _mousePosition;
        internal static bool _fire1;
        internal static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        public static int touchCount => _touches.Length;

        public static Touch GetTouch(int index) => _touches[index];

        public static Vector3 mousePosition => _mousePosition;

        /// <summary>
        /// Only "Fire1" is known here, and any other name gives false, whereas Unity reads the
        /// buttons set up in the Input Manager and throws for a name that is not set up.
        /// </summary>
        public static bool GetButton(string buttonName) => buttonName == "Fire1" && _fire1;

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);

        internal static void EndFrame() {
            _touches = new Touch[0];
            _keysDown.Clear();
        }

        internal static void Reset() {
            EndFrame();
            _mousePosition = default;
            _fire1 = false;
        }
    }
}

// Stand-in for UnityEngine's Debug, Application, Screen and SystemInfo: logs go to stdout and to
// Application.logMessageReceived; the device values are set by the host through Engine.
using System;

namespace UnityEngine {
    public enum LogType {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum NetworkReachability {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ScreenOrientation {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Debug {
        public static void Log(object message) => Write(LogType.Log, "[Log] ", ToText(message), "");

        public static void LogWarning(object message) => Write(LogType.Warning, "[Warning] ", ToText(message), "");

        public static void LogError(object message) => Write(LogType.Error, "[Error] ", ToText(message), "");

        public static void LogException(Exception exception) {
            Console.WriteLine("[Exception] " + exception);
            Application.Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        static string ToText(object message) => message == null ? "Null" : message.ToString();

        /// <summary>
        /// Log callbacks get an empty stack trace here, while Unity passes the real one. The
        /// console line also carries a type prefix that Unity's log does not.
        /// </summary>
        static void Write(LogType type, string prefix, string text, string stackTrace) {
            Console.WriteLine(prefix + text);
            Application.Raise(text, stackTrace, type);
        }
    }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability => Engine.InternetReachability;

        /// <summary>
        /// This only sets a flag for the host to read; Unity's Quit ends the player.
        /// </summary>
        public static void Quit() {
            Engine.QuitRequested = true;
        }

        internal static void Raise(string condition, string stackTrace, LogType type) {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset() {
            logMessageReceived = null;
            targetFrameRate = -1;
        }
    }

    public static class Screen {
        /// <summary>
        /// Width, height and dpi stay at 1080 by 1920 at 420 dpi until the host changes them or
        /// Reset restores them. Unity reports the real display instead.
        /// </summary>
        internal static int _width = 1080;
        internal static int _height = 1920;
        internal static float _dpi = 420f;

        public static int width => _width;

        public static int height => _height;

        public static float dpi => _dpi;

        public static bool autorotateToPortrait { get; set; } = true;

        public static bool autorotateToPortraitUpsideDown { get; set; } = true;

        public static bool autorotateToLandscapeLeft { get; set; } = true;

        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

        internal static void Reset() {
            _width = 1080;
            _height = 1920;
            _dpi = 420f;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
            orientation = ScreenOrientation.Portrait;
        }
    }

    public static class SystemInfo {
        internal const string DefaultModel = "Stand-in Phone";
        internal static string _deviceModel = DefaultModel;

        public static string deviceModel => _deviceModel;
    }
}

/*
 * Puts a bracketed tag in front of the message when one is given, then passes it to Unity's log,
 * warning or error channel.
 */
using UnityEngine;

namespace Galnovia.Helpers {

    /// <summary>
    /// Logging through UnityEngine.Debug with an optional "[tag] " prefix.
    /// </summary>
    public static class DDebug {

        public static void Log(string message, string tag = null) {
            Debug.Log(Tagged(message, tag));
        }

        public static void LogWarning(string message, string tag = null) {
            Debug.LogWarning(Tagged(message, tag));
        }

        public static void LogError(string message, string tag = null) {
            Debug.LogError(Tagged(message, tag));
        }

        private static string Tagged(string message, string tag) {
            // A null or empty tag leaves the message unchanged. For example, Log("ready", "Net")
            // logs "[Net] ready".
            return string.IsNullOrEmpty(tag) ? message : "[" + tag + "] " + message;
        }
    }
}

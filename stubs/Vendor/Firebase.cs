// Stand-in for the Firebase Unity SDK (app, remote config, analytics): dependencies are always there,
// remote config keeps defaults and fetches "key=value" lines from a file the host names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase {
    public enum DependencyStatus {
        Available
    }

    public static class FirebaseApp {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.RemoteConfig {
    public class ConfigSettings {
        public bool IsDeveloperMode { get; set; }
    }

    public struct ConfigValue {
        private readonly string _value;

        public ConfigValue(string value) {
            _value = value ?? "";
        }

        public string StringValue => _value ?? "";
        public double DoubleValue => double.Parse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture);
        public long LongValue => long.Parse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture);

        public bool BooleanValue {
            get {
                switch (StringValue.Trim().ToLowerInvariant()) {
                    case "1":
                    case "true":
                    case "t":
                    case "yes":
                    case "y":
                    case "on":
                        return true;
                    default:
                        return false;
                }
            }
        }
    }

    public static class FirebaseRemoteConfig {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> _active = new Dictionary<string, string>();
        private static Dictionary<string, string> _fetched;

        public static string FetchFile;
        /// <summary>
        /// Settings is only stored and reset here, and nothing reads IsDeveloperMode; in the SDK,
        /// developer mode lifts the fetch throttling.
        /// </summary>
        public static ConfigSettings Settings { get; set; } = new ConfigSettings();

        static FirebaseRemoteConfig() {
            Engine.OnReset += Clear;
        }

        private static void Clear() {
            lock (_lock) {
                _defaults.Clear();
                _active = new Dictionary<string, string>();
                _fetched = null;
                FetchFile = null;
                Settings = new ConfigSettings();
            }
        }

        public static void SetDefaults(IDictionary<string, object> defaults) {
            lock (_lock) {
                _defaults.Clear();
                foreach (KeyValuePair<string, object> entry in defaults) {
                    _defaults[entry.Key] = ToConfigString(entry.Value);
                }
            }
        }

        public static Task FetchAsync() {
            string path = FetchFile;
            Dictionary<string, string> fetched = null;
            if (path != null && File.Exists(path)) {
                fetched = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(path)) {
                    int eq = line.IndexOf('=');
                    if (eq > 0) {
                        fetched[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            lock (_lock) {
                if (fetched != null) {
                    _fetched = fetched;
                }
            }
            // The task is already complete when returned, so an await or ContinueWith runs at
            // once; the SDK's fetch finishes later, after a network round trip.
            return Task.CompletedTask;
        }

        public static bool ActivateFetched() {
            lock (_lock) {
                if (_fetched == null) {
                    return false;
                }
                _active = _fetched;
                _fetched = null;
                return true;
            }
        }

        public static ConfigValue GetValue(string key) {
            lock (_lock) {
                if (_active.TryGetValue(key, out string value) || _defaults.TryGetValue(key, out value)) {
                    return new ConfigValue(value);
                }
                return new ConfigValue("");
            }
        }

        private static string ToConfigString(object value) {
            if (value is bool b) {
                return b ? "true" : "false";
            }
            if (value is double d) {
                return d.ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace Firebase.Analytics {
    public static class FirebaseAnalytics {
        public static bool CollectionEnabled { get; private set; } = true;

        static FirebaseAnalytics() {
            Engine.OnReset += () => CollectionEnabled = true;
        }

        public static void SetAnalyticsCollectionEnabled(bool enabled) {
            CollectionEnabled = enabled;
        }
    }
}

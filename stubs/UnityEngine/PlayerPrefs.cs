// Stand-in for UnityEngine.PlayerPrefs: typed values kept in memory, read from and written to a file
// the host names (one "type<TAB>key<TAB>value" entry a line, escaped).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
    public static class PlayerPrefs {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private static string _path;

        internal static void UseFile(string path) {
            lock (_lock) {
                _path = path;
                _values.Clear();
                if (path == null || !File.Exists(path)) {
                    return;
                }
                foreach (string line in File.ReadAllLines(path)) {
                    string[] parts = line.Split('\t');
                    if (parts.Length != 3) {
                        continue;
                    }
                    string key = Unescape(parts[1]);
                    string value = Unescape(parts[2]);
                    switch (parts[0]) {
                        case "int":
                            _values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        case "float":
                            _values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        case "string":
                            _values[key] = value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// With no file named through UseFile, Save writes nothing and values live only in memory.
        /// Unity's Save writes to the platform's preference store, and Unity also saves on quit,
        /// which this stub never does.
        /// </summary>
        public static void Save() {
            lock (_lock) {
                if (_path == null) {
                    return;
                }
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, object> entry in _values) {
                    string type, value;
                    if (entry.Value is int i) {
                        type = "int";
                        value = i.ToString(CultureInfo.InvariantCulture);
                    } else if (entry.Value is float f) {
                        type = "float";
                        value = f.ToString("R", CultureInfo.InvariantCulture);
                    } else {
                        type = "string";
                        value = (string)entry.Value;
                    }
                    sb.Append(type).Append('\t').Append(Escape(entry.Key)).Append('\t').Append(Escape(value)).Append('\n');
                }
                File.WriteAllText(_path, sb.ToString());
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static bool HasKey(string key) {
            lock (_lock) {
                return _values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key) {
            lock (_lock) {
                _values.Remove(key);
            }
        }

        public static void DeleteAll() {
            lock (_lock) {
                _values.Clear();
            }
        }

        private static T Get<T>(string key, T defaultValue) {
            lock (_lock) {
                return _values.TryGetValue(key, out object value) && value is T t ? t : defaultValue;
            }
        }

        private static void Set(string key, object value) {
            lock (_lock) {
                _values[key] = value;
            }
        }

        private static string Escape(string s) {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s) {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) {
                    i++;
                    c = s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i];
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

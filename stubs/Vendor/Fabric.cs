// Stand-in for the Fabric (Crashlytics) Unity SDK's manual start: it records that it was called.
using UnityEngine;

namespace Fabric.Runtime {
    public static class Fabric {
        public static bool Initialized { get; private set; }

        static Fabric() {
            Engine.OnReset += () => Initialized = false;
        }

        public static void Initialize() {
            Initialized = true;
        }
    }
}

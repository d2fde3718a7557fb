// Stand-in for UnityEngine's coroutine handles and yield instructions; the engine loop steps and resumes them.
using System;
using System.Collections;

namespace UnityEngine {
    public class YieldInstruction {
    }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        internal bool _done;
        internal int _stepFrame;
        internal object _wait;
        internal double _until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            _owner = owner;
            _routine = routine;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) {
            _seconds = seconds;
        }
    }

    /// <summary>
    /// In Unity this class derives from CustomYieldInstruction; here it is a plain class, and
    /// WaitUntil below is the same.
    /// </summary>
    public class WaitForSecondsRealtime {
        internal readonly float _seconds;

        public WaitForSecondsRealtime(float time) {
            _seconds = time;
        }
    }

    public sealed class WaitUntil {
        internal readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) {
            _predicate = predicate;
        }
    }
}

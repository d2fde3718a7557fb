// Stand-in for UnityEngine.Events.UnityEvent and UnityAction. Stand-in only: AddPersistentListener records a target and
// method name the way a scene saves them, so Instantiate re-points the target to the clone.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Reflection;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent {
        [Serializable]
        class PersistentCall {
            public Object target;
            public string method;
        }

        [SerializeField] List<PersistentCall> _persistentCalls = new List<PersistentCall>();
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void AddPersistentListener(Object target, string methodName) {
            _persistentCalls.Add(new PersistentCall { target = target, method = methodName });
        }

        public void Invoke() {
            foreach (var call in _persistentCalls.ToArray()) {
                if (call.target == null) {
                    continue;
                }
                // Only parameterless methods are found here, while Unity's persistent calls can
                // also pass one stored argument.
                var m = Engine.FindMethod(call.target.GetType(), call.method, 0);
                if (m == null) {
                    Debug.LogError("Missing method " + call.target.GetType().Name + "." + call.method + " for a persistent listener.");
                    continue;
                }
                try {
                    m.Invoke(call.target, null);
                }
                catch (TargetInvocationException e) {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            foreach (var listener in _listeners.ToArray()) {
                listener();
            }
        }
    }
}

using UnityEngine;

namespace Galnovia.Helpers {

    /// <summary>
    /// Component with one live instance: the first one to wake keeps Instance, later copies destroy
    /// their own object, and a destroyed instance frees the slot for the next one.
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T> {

        private static T _instance;

        public static T Instance { get { return _instance; } }

        protected virtual void Awake() {
            if (_instance != null && _instance != this) {
                Destroy(gameObject);
                return;
            }

            _instance = (T)this;
            Init();
        }

        public virtual void Init() {
        }

        protected virtual void OnDestroy() {
            if (_instance == this) {
                _instance = null;
            }
        }
    }
}

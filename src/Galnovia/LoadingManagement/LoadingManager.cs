using UnityEngine;

namespace Galnovia.LoadingManagement {

    /// <summary>
    /// Keeps the loading screen shown from the boot scene until the game's UI has started; a
    /// manager from a later boot replaces the earlier one.
    /// </summary>
    public class LoadingManager : MonoBehaviour {

        [SerializeField] private GameObject _LoadingScreen;

        private static LoadingManager _instance;

        private void Awake() {
            if (_instance != null && _instance != this) {
                Destroy(_instance.gameObject);
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy() {
            if (_instance == this) {
                _instance = null;
            }
        }

        public static void FinishLoading() {
            if (_instance != null) {
                _instance._LoadingScreen.SetActive(false);
            }
        }
    }
}

/*
 * Controls the fight camera: while the primary button is held, it finds dropped coins under the
 * pointer and sends them flying at once, and it moves the camera between preset poses. Those poses
 * are plain Camera objects used only as templates; SetMainCamTo copies their position and
 * orthographic size onto the one camera in use. Level-up framing is chosen by a device model
 * check, then by the tablet flag, then a default.
 */
using UnityEngine;

namespace Fight {
    public class FightCameraController : MonoBehaviour {

        [SerializeField]
        private Camera _UsedCamera;

        [SerializeField]
        private Camera _ProtagonistCameraOnLevelUp;
        [SerializeField]
        private Camera _ProtagonistCameraOnLevelUpTablet;
        [SerializeField]
        private Camera _ProtagonistCameraOnLevelUpIPhoneX;
        [SerializeField]
        private Camera _DefaultCamera;

        [SerializeField]
        private float _RaysphereRadius = 0.3f;
        [SerializeField]
        private LayerMask _RaysphereLayerMask;


        private Collider2D[] _currentHits;
        private Ray _currentRay;
        private FightDroppedCoin _currentCoin;

        public Camera MainCamera {
            get { return _UsedCamera; }
        }
        

        private void Awake() {
            // Fixed buffer of 15, so at most 15 colliders are handled in one frame.
            _currentHits = new Collider2D[15];
        }

        public void Update() {

            // GetButton is true on every frame while held, so dragging across coins collects each
            // one it passes.
            if (Input.GetButton("Fire1")) {

                _currentRay = _UsedCamera.ScreenPointToRay(Input.mousePosition);
                // The non-allocating overlap does not clear slots it leaves unused, so clearing
                // first keeps colliders from an earlier frame from being processed again.
                ResetCurrentHits();
                // Uses only the ray origin, the pointer's world point on a 2D plane, as the circle
                // center.
                Physics2D.OverlapCircleNonAlloc(_currentRay.origin, _RaysphereRadius, _currentHits, _RaysphereLayerMask);
                for (int i = 0; i < _currentHits.Length; i++) {
                    if (_currentHits[i] != null) {

                        // Every collider on the layer mask is treated as a coin.
                        _currentCoin = _currentHits[i].GetComponent<FightDroppedCoin>();
                        _currentCoin.ForceLastFlight();

                    }
                }

            }

        }

        private void ResetCurrentHits() {
            for (int i = 0; i < _currentHits.Length; i++) {
                _currentHits[i] = null;
            }
        }

        public void TurnProtagonistCam(bool onOff) {
            if (onOff) {
                // Checked before the tablet flag, so a matching device model always gets its own
                // framing.
                if (SystemInfo.deviceModel.Contains("iPhone10")) {
                    SetMainCamTo(_ProtagonistCameraOnLevelUpIPhoneX);
                } else if (GameLogic.IsTablet) {
                    SetMainCamTo(_ProtagonistCameraOnLevelUpTablet);
                } else {
                    SetMainCamTo(_ProtagonistCameraOnLevelUp);
                }
            } else {
                SetMainCamTo(_DefaultCamera);
            }
        }

        /// <summary>
        /// Copies only position and orthographic size; rotation and other settings of the camera in
        /// use stay unchanged.
        /// </summary>
        public void SetMainCamTo(Camera copyFrom) {
            _UsedCamera.transform.position = copyFrom.transform.position;
            _UsedCamera.orthographicSize = copyFrom.orthographicSize;
        }
    }

}

/*
 * Turns single-finger touches on the merge board into taps and drags, and also pans and zooms the
 * camera. Each touch passes through TouchBegan, then TouchMoved or TouchStays, and ends in
 * TouchEnded; TouchCancelled, PutItemDown and BoardUsable all end a touch the same way. An item is
 * picked up on the first frame that counts as a drag and is reported to MergeManager. On release
 * it is dropped on the nearest tile. clickableItem, previousTile, touchActive and _dragging carry
 * state across those phases and are reset at the end of every touch. Pan and zoom each run as a
 * single restartable coroutine that refreshes world-positioned fight and UI elements on every
 * frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Merge {

    public class MergeCameraController : MonoBehaviour {

        [SerializeField] private Camera _Camera;
        [SerializeField] private MergeManager _MergeManager;
        [SerializeField] private LayerMask _RaycastLayermask;
  
        [SerializeField] private float _MovePosCoroutineDuration = 0.5f;
        [SerializeField] private float _ZoomOutCoroutineDuration = 0.5f;

        /// <summary>
        /// Seconds of unscaled time a finger must stay down before it counts as a drag even without
        /// moving.
        /// </summary>
        private const float _DRAG_THRESHOLD = 0.12f;
        private const float _LOCK_DRAG_TOLERANCE_PIXELS = 25f;
        /// <summary>
        /// The tolerance is 0.078125 inches on screens above 150 dpi and 25 pixels otherwise; at
        /// 320 dpi both equal 25 pixels.
        /// </summary>
        private const float _LOCK_DRAG_TOLERANCE_INCHES = 0.078125f;

        private float _startingOrthoSize;

        /// <summary>
        /// The merge item picked up by the current touch, or null when nothing is held.
        /// </summary>
        private MergeItem clickableItem;
        /// <summary>
        /// The tile highlighted as the drop target during a drag; null when no drag is in progress.
        /// </summary>
        private MergeTile previousTile;

        private float _timeSinceClicked;
        private Vector3 _pressPosition;
        private bool _dragging;

        /// <summary>
        /// False for the rest of a touch that began on UI or on a box, so later phases ignore it;
        /// reset to true when the touch ends.
        /// </summary>
        private bool touchActive = true;
        private bool _boardUsable = true;

        /// <summary>
        /// Handles of the running coroutines, kept so that a new pan or zoom can stop the previous
        /// one.
        /// </summary>
        private IEnumerator _movePosCoroutine;
        private float _movePosCoroutineTime;
        private float _movePosCoroutineEval;
        private Vector3 _movePosCoroutineStart;

        private IEnumerator _zoomOutCoroutine;
        private float _zoomOutCoroutineTime;
        private float _zoomOutCoroutineEval;
        private float _zoomOutCoroutineStart;

        /// <summary>
        /// Copy of the touch from its Began phase, used when a touch has to be ended from outside
        /// the input loop.
        /// </summary>
        private Touch _touchBegan;

        public Camera MainCamera { get { return _Camera; } }

        private void Start() {
            _startingOrthoSize = _Camera.orthographicSize;
        }

        private void Update() {
            // While the board is unusable, no touch phases are handled at all.
            if (_boardUsable) {
                HandleInput();
            }
        }

        private void HandleInput() {
            if (Input.touchCount == 1) {
                Touch touch = Input.GetTouch(0);
                switch (touch.phase) {
                    case TouchPhase.Began:
                        TouchBegan(touch);
                        break;
                    case TouchPhase.Moved:
                        TouchMoved(touch);
                        break;
                    case TouchPhase.Stationary:
                        TouchStays(touch);
                        break;
                    case TouchPhase.Ended:
                        TouchEnded(touch);
                        break;
                    case TouchPhase.Canceled:
                        TouchCancelled(touch);
                        break;
                }
            }
            else if (Input.touchCount > 1) {
                // With two or more fingers down, the first touch is ended every frame, which drops
                // any held item at its position.
                Touch touch = Input.GetTouch(0);
                TouchCancelled(touch);
            }
        }

        private void TouchBegan(Touch touch) {
            _touchBegan = touch;
            //Checking UI presence - just ignore
            var tmpObjects = new System.Collections.Generic.List<RaycastResult>();
            // Any hit makes the whole touch inactive until it ends.
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = touch.position;
            EventSystem.current.RaycastAll(pointer, tmpObjects);
            // Any UI raycast hit marks the touch inactive, so a press on an overlay never reaches
            // the board.
            if (tmpObjects.Count > 0) {
                touchActive = false;
                return;
            }
            //Check if box was clicked - can be clicked instantly
            var box = GetClicked<MergeItem>(touch.position);
            // Cells whose type is not ITEM act as boxes and are selected on press, with no drag
            // needed.
            var isBoxClicked = box != null && box.MyMergeCellType != MergeCellType.ITEM;
            if (isBoxClicked) {
                BoxClicked(box);
                return;
            }
            //Checking for moving on mergeable items!
            _dragging = false;
            _timeSinceClicked = Time.unscaledTime;
            _pressPosition = touch.position;
        }

        private void TouchMoved(Touch touch) {
            // A drag starts once the finger leaves the tolerance circle or after 0.12 s, whichever
            // comes first. For example, a 40-pixel move at 100 dpi starts it at once, while a
            // still finger starts it after 0.12 s.
            var shouldTestForDragging = !IsDragToleranceOK(touch.position, _pressPosition) || Time.unscaledTime - _timeSinceClicked > _DRAG_THRESHOLD;
            if (shouldTestForDragging) {
                _dragging = true;
                // Moves the held item under the finger and moves the highlight to the nearest
                // tile. The highlight changes only if a tile was found when the item was picked
                // up.
                var isMergeItemDragged = clickableItem && touchActive;
                if (isMergeItemDragged) {
                    Vector3 pos = _Camera.ScreenToWorldPoint(touch.position);
                    clickableItem.FollowTouch(pos);
                    var closestTile = GetClosestTile(touch.position);
                    //Change currently tile
                    if (closestTile != null && previousTile != null && closestTile.transform != previousTile.transform) {
                        previousTile.SetNotCurrent();
                        previousTile = closestTile;
                        previousTile.SetCurrent();
                    }
                }
                // The item is picked up lazily at the current finger position on the first drag
                // frame, not at the press position.
                if (clickableItem == null && touchActive) {
                    var item = GetClicked<MergeItem>(touch.position);
                    if (item != null) {
                        clickableItem = item;
                        if (clickableItem.MyMergeCellType != MergeCellType.ITEM) {
                            BoxClicked(clickableItem);
                            return;
                        }
                        if (clickableItem.MyMergeCellType == MergeCellType.ITEM) {
                            _MergeManager.ItemSelected(clickableItem);
                            var tile = GetClosestTile(touch.position);
                            if (tile != null) {
                                // The tile under the item at pickup becomes the first drop target
                                // and is highlighted.
                                previousTile = tile;
                                if (previousTile != null) {
                                    previousTile.SetCurrent();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A finger held still goes through the drag logic too, but only after the time threshold,
        /// so a long press picks an item up.
        /// </summary>
        private void TouchStays(Touch touch) {
            if (Time.unscaledTime - _timeSinceClicked > _DRAG_THRESHOLD) {
                TouchMoved(touch);
            }
        }

        private void TouchEnded(Touch touch) {
            // Without a drag, the touch counts as a tap; a held item that was never dragged is
            // reported as left nowhere.
            if (!_dragging) {
                if (clickableItem == null && touchActive) {
                    var item = GetClicked<MergeItem>(touch.position);
                    if (item != null) {
                        clickableItem = item;
                    }
                }
                else if (clickableItem != null && touchActive) {
                    _MergeManager.ItemLeftNowhere();
                }
            }
            else {
                //if some comparrison during dragging
                if (clickableItem && touchActive) {
                    // Drops on the tile nearest the release point, or on the last highlighted tile
                    // when none is found.
                    var tile = GetClosestTile(touch.position);
                    //if we return to the tile, we don't want nulll here!
                    if (tile != null) {
                        var gridPos = tile.MyGridPosition;
                        _MergeManager.ItemLeftOnPosition(gridPos);
                    }
                    else {
                        _MergeManager.ItemLeftOnPosition(previousTile.MyGridPosition);
                    }
                }
            }

            // Resets the shared touch state, so every touch starts with nothing held and input
            // active.
            clickableItem = null;
            previousTile = null;

            touchActive = true;
            _dragging = false;
        }

        /// <summary>
        /// A cancelled touch is treated exactly like a release at its last position.
        /// </summary>
        private void TouchCancelled(Touch touch) {
            TouchEnded(touch);
        }

        private void BoxClicked(MergeItem item) {
            touchActive = false;
            _MergeManager.ItemSelected(item);
        }

        /// <summary>
        /// Ends the current touch at its press position, for callers that need any held item put
        /// down at once.
        /// </summary>
        public void PutItemDown() {
            if (touchActive) {
                TouchCancelled(_touchBegan);
            }
        }

        /// <summary>
        /// Returns true while the finger is still within the tolerance, meaning it has not yet
        /// moved enough to count as a drag.
        /// </summary>
        private bool IsDragToleranceOK(Vector2 startPos, Vector2 endPos) {
            float distance = (startPos - endPos).magnitude;
            // check with physical distance if possible
            if (Screen.dpi > 150f) {
                return distance / Screen.dpi < _LOCK_DRAG_TOLERANCE_INCHES;
            }
            return distance < _LOCK_DRAG_TOLERANCE_PIXELS;
        }

        /// <summary>
        /// Returns an array of exactly hitCount entries; slots past the actual number of hits keep
        /// their default value.
        /// </summary>
        public RaycastHit2D[] RaycastInPos(int hitCount, Vector2 screenPoint) {
            var ray = _Camera.ScreenPointToRay(screenPoint);
            RaycastHit2D[] hitArr = new RaycastHit2D[hitCount];
            Physics2D.RaycastNonAlloc(ray.origin, ray.direction, hitArr, Mathf.Infinity, _RaycastLayermask);
            return hitArr;
        }

        /// <summary>
        /// Casts a 2D ray along the camera ray through the screen point. It returns the component T
        /// on the first hit object, or null when nothing is hit or the component is missing.
        /// </summary>
        private T GetClicked<T>(Vector3 position) where T : class {
            //position - screen
            var ray = _Camera.ScreenPointToRay(position);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, _RaycastLayermask);
            if (hit.transform != null) {
                return hit.transform.gameObject.GetComponent<T>();
            }
            return null;
        }

        private MergeTile GetClosestTile(Vector3 position) {
            // z = 10 places the point 10 units in front of the camera before converting; the
            // nearest tile is then found by MergeManager.
            var worldPosition = _Camera.ScreenToWorldPoint(new Vector3(position.x, position.y, 10));
            return _MergeManager.GetClosestTile(worldPosition);
        }

        public float GetCurrOrthoSize() {
            return _Camera.orthographicSize;
        }

        /// <summary>
        /// Acts only on a real change. Disabling the board during an active touch ends it through
        /// TouchCancelled, so a held item is dropped instead of left hanging.
        /// </summary>
        public void BoardUsable(bool usable) {
            if (_boardUsable != usable) {
                _boardUsable = usable;
                if (!_boardUsable && touchActive) {
                    TouchCancelled(_touchBegan);
                }
            }
        }

        // move to center

        public void MoveToCenter(Vector2 center, bool moveImmediately) {
            // Keeps the camera's current z. A non-immediate move first stops any running pan, so
            // only one coroutine writes the position.
            if (moveImmediately) {
                MoveToPositionImmediately(new Vector3(center.x, center.y, transform.position.z));
            }
            else {
                if (_movePosCoroutine != null) {
                    StopCoroutine(_movePosCoroutine);
                }
                _movePosCoroutine = MoveToPosition(new Vector3(center.x, center.y, transform.position.z));
                StartCoroutine(_movePosCoroutine);
            }
        }

        private void MoveToPositionImmediately(Vector3 destinationPoint) {
            transform.position = destinationPoint;
        }

        private IEnumerator MoveToPosition(Vector3 destinationPoint) {
            _movePosCoroutineTime = 0f;
            _movePosCoroutineEval = 0f;
            _movePosCoroutineStart = transform.position;

            // eval is time/duration and is computed before time advances, so the first frame stays
            // at the start. With duration 0.5 and 0.1 s frames, eval runs 0, 0.2 … 1.0 and then
            // the loop exits.
            while (_movePosCoroutineEval < 1f) {
                _movePosCoroutineEval = _movePosCoroutineTime / _MovePosCoroutineDuration;
                transform.position = Vector3.Lerp(_movePosCoroutineStart, destinationPoint, _movePosCoroutineEval);
                _movePosCoroutineTime += Time.deltaTime;
                GameLogic.CurrentFightManager.UpdateWorldPositionsBasedOnResolution();
                GameLogic.CurrentInGameUI.UpdateWorldPositionsBasedOnResolution();
                yield return null;
            }
            // Snaps exactly to the target and refreshes once more, since the last lerp step may
            // fall short of it.
            transform.position = destinationPoint;
            GameLogic.CurrentFightManager.UpdateWorldPositionsBasedOnResolution();
            GameLogic.CurrentInGameUI.UpdateWorldPositionsBasedOnResolution();
        }

        // zoom out

        public void ZoomOut(float newOrthoSize, bool immediately = false) {
            // Sets any orthographic size, larger or smaller, either at once or over
            // _ZoomOutCoroutineDuration, after stopping a running zoom.
            if (immediately) {
                _Camera.orthographicSize = newOrthoSize;
            }
            else {
                if (_zoomOutCoroutine != null) {
                    StopCoroutine(_zoomOutCoroutine);
                }
                _zoomOutCoroutine = ZoomOutToSpecifiedValue(newOrthoSize);
                StartCoroutine(_zoomOutCoroutine);
            }
        }

        /// <summary>
        /// Same timing scheme as MoveToPosition, applied to orthographicSize, ending with an exact
        /// set and a final refresh.
        /// </summary>
        private IEnumerator ZoomOutToSpecifiedValue(float value) {
            _zoomOutCoroutineTime = 0f;
            _zoomOutCoroutineEval = 0f;
            _zoomOutCoroutineStart = _Camera.orthographicSize;

            while (_zoomOutCoroutineEval < 1f) {
                _zoomOutCoroutineEval = _zoomOutCoroutineTime / _ZoomOutCoroutineDuration;
                _Camera.orthographicSize = Mathf.Lerp(_zoomOutCoroutineStart, value, _zoomOutCoroutineEval);
                _zoomOutCoroutineTime += Time.deltaTime;
                GameLogic.CurrentFightManager.UpdateWorldPositionsBasedOnResolution();
                GameLogic.CurrentInGameUI.UpdateWorldPositionsBasedOnResolution();
                yield return null;
            }
            _Camera.orthographicSize = value;
            GameLogic.CurrentFightManager.UpdateWorldPositionsBasedOnResolution();
            GameLogic.CurrentInGameUI.UpdateWorldPositionsBasedOnResolution();
        }
    }
}

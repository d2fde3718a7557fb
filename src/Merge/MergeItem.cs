/*
 * Controls one item object on the merge board. It shows the sprite and damage text for its type
 * and level, draws in front of or behind other items based on its row, and repeats an idle pulse.
 * SetItem configures the object. SetLootFromMonster flies it onto the board and blocks pickup
 * until it arrives. OnItemClicked and OnItemReleased handle holding it, while MoveTo lerps it to a
 * cell and runs a completion callback once. Evolve either unlocks a chest-like type into an ITEM
 * at the same level or raises an ITEM's level by one.
 */
using System.Collections;
using Galnovia.Helpers;
using UnityEngine;
using Action = System.Action;
using UnityEngine.UI;

namespace Merge
{
    public class MergeItem : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _Renderer;
        [SerializeField] private Animator _Animator;
        [SerializeField] private BoxCollider2D _Collider;
        [SerializeField] private ParticleSystem _ParticleSystem;
        [SerializeField] private ParticleSystem _BoxParticleSystem;
        [SerializeField] private ParticleSystem _BonusParticleSysem;
        [SerializeField] private Text _DamageText;
        [SerializeField] private SpriteRenderer _ChestShadow;
        /// <summary>
        /// Range in seconds for the random delay between idle pulses.
        /// </summary>
        [SerializeField] private float _MinTimeToPulse = 3;
        [SerializeField] private float _MaxTimeToPulse = 5;

        [Header("Arriving from loot")]
        [SerializeField] private AnimationCurve _FlyXCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] private AnimationCurve _FlyYCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] private AnimationCurve _FlyScaleCurve = AnimationCurve.Linear(0, 1, 1, 1);

        private MergeCellType _myMergeCellType;
        private Coroutine _moveCoroutine;
        private Action _onReachDestination;
        private Action _onCashArrived;
        private int _level;
        private Vector2 _positionDestination;
        private bool _isGrounded = true;

        //arriving from loot
        private IEnumerator _setLootFromMonsterCoroutine;
        /// <summary>
        /// False while the item flies in from loot; OnItemClicked ignores clicks until it is true.
        /// </summary>
        private bool _arrived = false;
        private Vector2 _targetGridPos;
        private Vector3 _startScale;

        //just for managing sorting order inside the grid
        private int _row;
        private int _column;

        /// <summary>
        /// Higher orders draw in front. A held item sits above all others, and the other two bases
        /// subtract the row, so an ITEM in row 2 gets 98 and is drawn behind one in row 0 at 100.
        /// </summary>
        public const int SORTING_ORDER_HELD = 300;
        public const int SORTING_ORDER_BOXDROP = 200;
        public const int SORTING_ORDER_NORMAL = 100;
        public MergeCellType MyMergeCellType => _myMergeCellType;
        public int Level => _level;
        /// <summary>
        /// Looked up from the manager on every access, using the current type and level.
        /// </summary>
        public MergeItemScriptable MyScriptable => GameLogic.CurrentMergeManager.GetMyScriptable(_myMergeCellType, _level);
        public int Row => _row;
        public int Column => _column;

        private void Awake()
        {
            // PulseAnimation reschedules itself each time, so this one call starts a loop that
            // continues for the object's life.
            Invoke(nameof(PulseAnimation), UnityEngine.Random.Range(_MinTimeToPulse, _MaxTimeToPulse));
        }

        public MergeItemScriptable MyInsideScriptable(int levelOffset = 0)
        {
            return GameLogic.CurrentMergeManager.GetInsideScriptable(_level + levelOffset);
        }

        private void PulseAnimation()
        {
            // Only ITEM types pulse; other types just reschedule.
            if (_myMergeCellType == MergeCellType.ITEM)
            {
                _Animator.SetTrigger("IdlePulse");
            }
            Invoke(nameof(PulseAnimation), UnityEngine.Random.Range(_MinTimeToPulse, _MaxTimeToPulse));
        }

        public void FollowTouch(Vector2 position)
        {
            // The Lerp factor is deltaTime times 50. At 60 fps that is about 0.83 of the remaining
            // distance per frame. Lerp clamps at 1, so at 20 ms or more per frame the item snaps
            // straight to the touch.
            transform.position = Vector2.Lerp(transform.position, position, Time.deltaTime * 50);
        }

        public void MoveImmediately(Vector2 position)
        {
            transform.position = position;
        }

        public void SetItem(int level, MergeCellType mergeCellType, int row, int column)
        {
            _column = column;
            _row = row;

            // Setting an item directly counts as arrived, so it can be picked up at once.
            _arrived = true;
            _level = level;
            _Renderer.sprite = GameLogic.CurrentMergeManager.GetMyScriptable(mergeCellType, level).Icon;
            _DamageText.text = GameLogic.CurrentMergeManager.GetMyScriptable(mergeCellType, level).Damage.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray);
            _myMergeCellType = mergeCellType;
            if (_myMergeCellType != MergeCellType.ITEM)
            {
                _ChestShadow.gameObject.SetActive(true);
                _Renderer.sortingOrder = SORTING_ORDER_BOXDROP - _row;
                _Animator.SetTrigger("Drop");
                // Advances the animator by a tiny step so the Drop trigger is processed now rather
                // than on the next frame.
                _Animator.Update(0.001f);
            }
            else
            {
                _ChestShadow.gameObject.SetActive(false);
                // ITEM types hide the chest shadow and use the normal sorting base.
                _Renderer.sortingOrder = SORTING_ORDER_NORMAL - _row;
            }
        }

        public void SetLootFromMonster(Vector3 startWorldPos, Vector2 targetGridPos, float duration)
        {
            _arrived = false;

            transform.position = startWorldPos;
            _targetGridPos = targetGridPos;
            // Clears any Drop trigger left by SetItem and forces idle, so the flight starts from
            // the idle pose.
            _Animator.ResetTrigger("Drop");
            _Animator.SetTrigger("ForceIdle");
            _Animator.Update(0.001f);

            // The enumerator is kept so ForceArrival can stop this same flight.
            _setLootFromMonsterCoroutine = SetLootFromMonsterCoroutine(startWorldPos, duration);
            StartCoroutine(_setLootFromMonsterCoroutine);
        }

        private IEnumerator SetLootFromMonsterCoroutine(Vector3 startWorldPos, float duration)
        {
            _arrived = false;
            _startScale = transform.localScale;
            // _startScale is taken from the scale before the flight and multiplied by the curve
            // each frame.
            transform.localScale = _startScale * _FlyScaleCurve.Evaluate(0f);

            float t = 0f;
            float eval = 0f;
            do
            {
                t += Time.deltaTime;
                // eval goes from just above 0 to at least 1. The loop exits after the first frame
                // where it reaches 1, so the last position uses the curves at or slightly past 1.
                // LerpUnclamped lets curves that overshoot 0..1 move the item past its start or
                // target.
                eval = t / duration;
                Vector3 currentPos = transform.position;
                currentPos.x = Mathf.LerpUnclamped(startWorldPos.x, _targetGridPos.x, _FlyXCurve.Evaluate(eval));
                currentPos.y = Mathf.LerpUnclamped(startWorldPos.y, _targetGridPos.y, _FlyYCurve.Evaluate(eval));
                transform.position = currentPos;
                transform.localScale = _startScale * _FlyScaleCurve.Evaluate(eval);
                yield return null;
            }
            while (eval<1f);

            Arrived(false);
            yield return null;

        }

        public void ForceArrival()
        {
            if (_setLootFromMonsterCoroutine != null)
            {
                // Stops the flight wherever it currently is; Arrived only sets the flag and does
                // not snap the position.
                StopCoroutine(_setLootFromMonsterCoroutine);
            }
            Arrived(true);
        }

        private void Arrived(bool forced)
        {
            if (!_arrived)
            {
                // Arrival only flips _arrived, which unlocks OnItemClicked.
                _arrived = true;
            }
        }

        public void OnItemClicked()
        {
            // Clicks count only after arrival and only for ITEM types; chest-like types cannot be
            // picked up.
            if (_arrived && _myMergeCellType == MergeCellType.ITEM)
            {
                _isGrounded = false;
                _Animator.SetTrigger("PickUp");
                _Animator.ResetTrigger("CashGenerated");
                // While held the item draws above everything, whatever its row.
                _Renderer.sortingOrder = SORTING_ORDER_HELD;
            }
        }

        internal void ResetAnimation(bool isPaused)
        {
            // Restarts the Idle state from its first frame on layer 0.
            _Animator.Play("Idle", 0, 0f);
        }

        /// <summary>
        /// Each value multiplies the move lerp rate of 15: NORMAL 15, FAST 30, IMMEDIATE 60.
        /// </summary>
        public enum AnimationSpeed
        {
            NORMAL = 1,
            FAST = 2,
            IMMEDIATE = 4
        }

        public void Evolve()
        {
            // These four types unlock into an ITEM at their current level instead of gaining a
            // level.
            if (_myMergeCellType == MergeCellType.BOX || _myMergeCellType == MergeCellType.BONUS || _myMergeCellType == MergeCellType.GIFT || _myMergeCellType == MergeCellType.ORDER)
            {
                UpgradeBonusToItem();
            }
            else
            {
                // The pre-increment raises _level before SetItem reads it, so a level 4 ITEM
                // becomes level 5.
                SetItem(++_level, MergeCellType.ITEM, _row, _column);
                _Animator.SetTrigger("Evolve");
                PlayParticles(_ParticleSystem);
            }
        }

        public void UpgradeBonusToItem()
        {
            // The particle is chosen from the chest type, so it is shown before the type changes.
            ShowUnlockParticle();
            _myMergeCellType = MergeCellType.ITEM;
            SetItem(Level, _myMergeCellType, _row, _column);
        }

        private void ShowUnlockParticle()
        {
            ParticleSystem torender = null;
            // BOX and ORDER use the box particles; BONUS and GIFT use the bonus particles.
            if (_myMergeCellType == MergeCellType.BOX || _myMergeCellType == MergeCellType.ORDER)
            {
                torender = _BoxParticleSystem;
            }
            else
            {
                torender = _BonusParticleSysem;
            }
            PlayParticles(torender);
        }

        public void Evt_OnItemDrop()
        {
            _Renderer.sortingOrder = SORTING_ORDER_NORMAL - _row;
        }

        private void PlayParticles(ParticleSystem currParticles)
        {
            // Each call makes a new copy parented to the item, placed 0.15 up and at z -1 so it
            // draws in front.
            ParticleSystem localParticle = Instantiate(currParticles, transform);
            localParticle.transform.localPosition = new Vector3(0, 0.15f, -1);
        }

        public void MoveTo(Vector2 position, int row, int column, AnimationSpeed speed = AnimationSpeed.NORMAL, Action onFinish = null)
        {
            _row = row;
            _column = column;
            // Row, column and sorting are updated at once, before the move finishes.
            _Renderer.sortingOrder = SORTING_ORDER_NORMAL - _row;

            if (_moveCoroutine == null)
            {
                _moveCoroutine = StartCoroutine(MoveToPositionCoroutine(position, speed, onFinish));
            }
            else
            {
                // A move already running is finished first. That snaps the item to the old
                // destination and fires the old callback before the new move starts.
                FinishMoveCoroutine();
                _moveCoroutine = StartCoroutine(MoveToPositionCoroutine(position, speed, onFinish));
            }
            // StartCoroutine runs up to the first yield right away, so the coroutine has already
            // stored onFinish; this sets the same value again.
            _onReachDestination = onFinish;
        }

        public void MoveTo(Vector2 position, AnimationSpeed speed = AnimationSpeed.NORMAL, Action onFinish = null)
        {
            if (_moveCoroutine == null)
            {
                _moveCoroutine = StartCoroutine(MoveToPositionCoroutine(position, speed, onFinish));
            }
            else
            {
                FinishMoveCoroutine();
                _moveCoroutine = StartCoroutine(MoveToPositionCoroutine(position, speed, onFinish));
            }
            _onReachDestination = onFinish;
        }

        public void OnItemReleased()
        {
            // Unlike OnItemClicked, this does not check _arrived.
            if (_myMergeCellType == MergeCellType.ITEM)
            {
                _isGrounded = true;
                _Animator.SetTrigger("PutDown");
                _Animator.ResetTrigger("PickUp");
                _Renderer.sortingOrder = SORTING_ORDER_NORMAL - _row;
            }
        }

        private IEnumerator MoveToPositionCoroutine(Vector2 position, AnimationSpeed speed, Action onFinish)
        {
            _positionDestination = position;
            _onReachDestination = onFinish;
            // The collider is off for the whole move and is turned back on in FinishMoveCoroutine.
            _Collider.enabled = false;
            do
            {
                // At 60 fps, NORMAL covers about 25 percent of the remaining gap per frame.
                // IMMEDIATE reaches a factor of about 1 and lands in one frame.
                transform.position = Vector2.Lerp(transform.position, position, Time.deltaTime * (15 * (int)speed));
                yield return null;
            }
            while (Vector2.Distance(transform.position, position) > 0.01f);
            FinishMoveCoroutine();
        }

        private void FinishMoveCoroutine()
        {
            // The collider is turned back on even when no move is running.
            _Collider.enabled = true;
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
                transform.position = _positionDestination;
                // The callback is cleared right after it runs, so it fires only once.
                _onReachDestination?.Invoke();
                _onReachDestination = null;
                _moveCoroutine = null;
            }
        }

        public void Disable()
        {
            // Dropping the callbacks means a move still in progress finishes without invoking one.
            _onReachDestination = null;
            _onCashArrived = null;
        }
    }
}

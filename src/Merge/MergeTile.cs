/*
 * Represents one grid cell: it stores its row and column, layers its sprites by row, shows a grass
 * overlay on alternate cells, and swaps its sprites to the ones ProgressInfo supplies, either at
 * once or through an animator trigger after a delay. It also toggles two highlight objects for the
 * mergeable and current states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Merge
{
    public class MergeTile : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _MainRenderer;
        [SerializeField]
        private SpriteRenderer _GrassRenderer;
        [SerializeField]
        private Animator _MainAnimator;
        [SerializeField]
        private GameObject _Mergeable;
        [SerializeField]
        private GameObject _Current;

        private MergeGridPosition _myGridPosition;

        public MergeGridPosition MyGridPosition
        {
            get => _myGridPosition;
            set => _myGridPosition = value;
        }

        public void SetTile(int row, int col)
        {
            _myGridPosition = new MergeGridPosition(row, col);
            // Subtracts from the current value, so each call lowers it again; with a prefab order
            // of 10, row 3 gets 7 and draws behind row 2 at 8.
            _MainRenderer.sortingOrder = _MainRenderer.sortingOrder - row;
            _GrassRenderer.sortingOrder = _GrassRenderer.sortingOrder - row;
            // Checkerboard: cells (0,0) and (1,1) show grass, while (0,1) does not.
            if ((row + col) % 2 == 0)
            {
                _GrassRenderer.gameObject.SetActive(true);
            }
            else
            {
                _GrassRenderer.gameObject.SetActive(false);
            }
            // Advances the animator by one millisecond so it evaluates its state now rather than
            // on the next frame.
            _MainAnimator.Update(0.001f);
        }

        public void StartSpriteChanges(bool instant, float delay)
        {
            if (!instant)
            {
                StartCoroutine(StartSpriteChangesCoroutine(delay));
            }
            else
            {
                Evt_SwitchSprites();                
            }
        }
        
        private IEnumerator StartSpriteChangesCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            _MainAnimator.SetTrigger("UpdateSprites");
        }

        public void Evt_SwitchSprites()
        {
            _MainRenderer.sprite = ProgressInfo.TileMainSprite;
            _GrassRenderer.sprite = ProgressInfo.TileGrassSprite;
        }

        public void SetGood()
        {
            _Mergeable.SetActive(true);
        }

        public void SetCurrent()
        {
            _Current.SetActive(true);
        }

        public void SetNotCurrent()
        {
            _Current.SetActive(false);
        }

        public void SetNeutral()
        {
            _Mergeable.SetActive(false);
            _Current.SetActive(false);
        }

    }
}

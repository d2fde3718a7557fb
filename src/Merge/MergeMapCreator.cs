/*
 * Lays out tile objects on a grid under one parent as tiles are added, remembers the largest row
 * and column index seen, and keeps the camera framing the whole map. AddNewTile places a prefab
 * copy at column times tile width and row times tile height, grows _mapSize and calls
 * MoveToCenter. MoveToCenter fits an orthographic size to the padded map at the screen's aspect
 * ratio, scales it by the camera data for the current TilesBought count, and sends zoom and centre
 * to the camera controller. Start records the parent position that GetMapPosition adds grid
 * offsets to.
 */
using System;
using UnityEngine;

namespace Merge
{
    [Serializable]
    public class MergeMapCreatorCameraData
    {

        [SerializeField]
        private float _MoveToCenterWholeOrthoMod = 1.4f;

        [SerializeField]
        private float _MoveToCenterOffsetMod = -0.35f;

        public float MoveToCenterWholeOrthoMod => _MoveToCenterWholeOrthoMod;

        public float MoveToCenterOffsetMod => _MoveToCenterOffsetMod;
    }

    public class MergeMapCreator : MonoBehaviour
    {

        [Header("Map")]
        [SerializeField]
        private GameObject _TilePrefab;
        [SerializeField]
        private Transform _TilesParent;

        [Header("Camera")]
        [SerializeField]
        private MergeCameraController _CameraController;
        [SerializeField]
        private MergeMapCreatorCameraData[] _CamDataBasedOnTiles;
        [SerializeField]
        private MergeMapCreatorCameraData[] _iPhoneXCamDataBasedOnTiles;
        [SerializeField]
        private MergeMapCreatorCameraData[] _iPadCamDataBasedOnTiles;

        private Vector2 _mapContainerPosition;
        private Vector2 _tileSize;

        private Vector2 _mapSize = Vector2.zero;

        public MergeCameraController MainMergeCameraController => _CameraController;
        private Vector2 Size => new Vector2(_mapSize.x * _tileSize.x, _mapSize.y*_tileSize.y);

        /// <summary>
        /// A notched-screen layout wins over a tablet one; each array needs an entry at every index
        /// GameLogic.TilesBought can take, since MoveToCenter indexes it directly.
        /// </summary>
        public MergeMapCreatorCameraData[] CurrentCamDataBasedOnTiles
        {
            get
            {
                if (ScaleCanvasToiPhoneXNotch.NotchSet)
                    return _iPhoneXCamDataBasedOnTiles;
                if (GameLogic.IsTablet)
                    return _iPadCamDataBasedOnTiles;

                return _CamDataBasedOnTiles;
            }
        }

        private void Start()
        {
            _mapContainerPosition = new Vector2(_TilesParent.position.x,_TilesParent.position.y);
            // Called by name through Invoke, so renaming DelayedForceCam breaks this one-second
            // delayed forced recentre.
            Invoke("DelayedForceCam", 1f);
        }
             


        private void DelayedForceCam()
        {
            MoveToCenter(true);
        }

        public MergeTile AddNewTile(int row, int col, bool moveImmediately)
        {
            // Tile size comes from the prefab's collider on the first add; until then
            // GetMapPosition returns only the container position.
            if(_tileSize == Vector2.zero)
            {
                _tileSize = _TilePrefab.GetComponent<BoxCollider2D>().size;
            }

            if (row >= _mapSize.y || col >= _mapSize.x)
            {
                var newTile = Instantiate(_TilePrefab, _TilesParent.transform, false);
                newTile.transform.localPosition = new Vector2(col*_tileSize.x, row*_tileSize.y);

                var mergeTile = newTile.GetComponent<MergeTile>();
                mergeTile.SetTile(row,col);
                mergeTile.StartSpriteChanges(true, 0f);

                
               // _mapSize stores the largest column and row index, not a count, so Size/2 is the
               // midpoint between the first and last tile positions.
               if(col > _mapSize.x)
                {
                    _mapSize.x = col;
                }

                if(row > _mapSize.y)
                {
                    _mapSize.y = row;
                }


                MoveToCenter(moveImmediately);

                return mergeTile;
            } else
            {
                Debug.LogError("Trying to add tile which actualy exist!");
            }
            return null;
            
        }


        

        public Vector2 GetMapPosition(MergeGridPosition position)
        {
            return _mapContainerPosition + new Vector2(position.column * _tileSize.x, position.row*_tileSize.y);
        }

        private void MoveToCenter(bool moveImmediately = false)
        {
            // Example with _mapSize (3,4), tile size 1 and aspect 0.5: width 4*1.05=4.2, height
            // 5*1.7=8.5, so minNeededSize is 4.25; 4.25*0.5*2=4.25 is not below 4.2, so the height
            // rule stands.
            var overFilledHorizontal = (_mapSize.x + 1) * _tileSize.x * 1.05f;
            var overFilledVertical = (_mapSize.y + 1) * _tileSize.y * 1.7f;
            var aspectRatio = (float)Screen.width / (float)Screen.height;
            var minNeededSize =  overFilledVertical * 0.5f;

            // minNeededSize is half the visible height, so the visible width is
            // minNeededSize*aspect*2; at aspect 0.4 that is 3.4 < 4.2, so the size becomes
            // 4.2*0.5/0.4=5.25.
            if(minNeededSize * aspectRatio * 2 < overFilledHorizontal)
            {
                minNeededSize = overFilledHorizontal * 0.5f / aspectRatio;
            }

            minNeededSize *= CurrentCamDataBasedOnTiles[GameLogic.TilesBought].MoveToCenterWholeOrthoMod;

            _CameraController.ZoomOut(minNeededSize, moveImmediately);

            var offset = new Vector2(0f, CurrentCamDataBasedOnTiles[GameLogic.TilesBought].MoveToCenterOffsetMod * minNeededSize);

            _CameraController.MoveToCenter(Size/2f - offset, moveImmediately);
        }


    }
}

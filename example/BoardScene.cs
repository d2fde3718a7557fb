// A world scene's merge board: the root MergeManager with its map creator, merge camera, items container and item prefabs.
using System.Collections.Generic;
using UnityEngine;
using Merge;

namespace MergeFight.Example {
    public static class BoardScene {
        /// <summary>
        /// BoardPrefabs.Create and GameData.Create must have run first, because this reads their
        /// prefabs, gem list, chest data and tile costs.
        /// </summary>
        public static MergeManager Build(int world) {
            var root = Wire.Obj("MergeManager");
            var manager = root.AddComponent<MergeManager>();
            var tiles = Wire.Obj("Tiles", root);
            var spawn = Wire.Obj("Items", root);
            var cameraObject = Wire.Obj("MergeCamera", root, new Vector3(1f, 1.9f, -10f));
            var camera = cameraObject.AddComponent<Camera>();
            // An orthographic size of 4 shows 8 world units from bottom to top.
            camera.orthographicSize = 4f;
            // Raycasts hit only ItemLayer (1 << 10 = 1024), so item colliders are found and tile
            // colliders on ViewLayer are not.
            var cameraController = Wire.Add<MergeCameraController>(cameraObject, ("_Camera", camera), ("_MergeManager", manager),
                ("_RaycastLayermask", (LayerMask)(1 << BoardPrefabs.ItemLayer)));
            var map = Wire.Add<MergeMapCreator>("MapCreator", root, ("_TilePrefab", BoardPrefabs.Tile), ("_TilesParent", tiles.transform),
                ("_CameraController", cameraController), ("_CamDataBasedOnTiles", CameraData()),
                ("_iPhoneXCamDataBasedOnTiles", CameraData()), ("_iPadCamDataBasedOnTiles", CameraData()));
            // The gem array is copied into a new list.
            var items = Wire.Add<MergeableItemsContainer>("MergeableItems", root, ("_mergeableItems", new List<MergeItemScriptable>(GameData.Gems)),
                ("_boxData", GameData.BoxData), ("_bonusData", GameData.BonusData), ("_orderData", GameData.OrderData), ("_giftData", GameData.GiftData));
            return Wire.Set(manager, ("_Map", map), ("_PlaceToSpawn", spawn.transform), ("_MergeableItems", items),
                ("_BoxPrefab", BoardPrefabs.Box), ("_BonusPrefab", BoardPrefabs.Bonus), ("_GiftPrefab", BoardPrefabs.Gift),
                ("_OrderPrefab", BoardPrefabs.Order), ("_ItemPrefab", BoardPrefabs.Item), ("_NextTileCost", GameData.TileCosts));
        }

        static MergeMapCreatorCameraData[] CameraData() {
            // There is one entry more than there are tile costs: six costs give seven entries, all
            // with the same two modifiers. Each call builds its own array, so the three camera
            // data fields share no entries.
            var data = new MergeMapCreatorCameraData[GameData.TileCosts.Length + 1];
            for (int i = 0; i < data.Length; i++)
                data[i] = Wire.Set(new MergeMapCreatorCameraData(), ("_MoveToCenterWholeOrthoMod", 1.4f), ("_MoveToCenterOffsetMod", -0.35f));
            return data;
        }
    }
}

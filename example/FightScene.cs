// The fight part of a world scene: the root FightManager with its cameras, screen spots, coin and experience pools and the world-up cover.
using Fight;
using Galnovia.Pooling;
using UnityEngine;
using UnityEngine.UI;
using static MergeFight.Example.Wire;

namespace MergeFight.Example {
    public static class FightScene {
        /// <summary>
        /// This reads FightPrefabs.Coin, ExpPopup and LevelUpParticle, so FightPrefabs.Create must
        /// have run first; world chooses only the background sprite.
        /// </summary>
        public static FightManager Build(int world) {
            var root = Obj("FightManager");
            var cameraObject = Obj("FightCamera", root, new Vector3(0, 0, -10));
            var usedCamera = Add<Camera>(cameraObject);
            usedCamera.orthographicSize = 10;
            // The background is a child of the fight camera, so it moves with it.
            Add<FightCameraBackground>("FightBackground", cameraObject).gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite("FightBackground" + world);
            // The level-up poses are children of this anchor rather than of root, so their (0, 1,
            // -10) offsets are measured from it.
            var anchor = Obj("ProtagonistCamAnchor", root);
            // The default pose matches the used camera's position and its size of 10. The level-up
            // poses zoom in to size 3 for the plain pose and to 4 and 3.4 for the other two.
            var cameras = Add<FightCameraController>(cameraObject, ("_UsedCamera", usedCamera), ("_DefaultCamera", Pose("DefaultCamera", root, new Vector3(0, 0, -10), 10)),
                ("_ProtagonistCameraOnLevelUp", Pose("LevelUpCamera", anchor, new Vector3(0, 1, -10), 3)),
                ("_ProtagonistCameraOnLevelUpTablet", Pose("LevelUpCameraTablet", anchor, new Vector3(0, 1, -10), 4)),
                ("_ProtagonistCameraOnLevelUpIPhoneX", Pose("LevelUpCameraIPhoneX", anchor, new Vector3(0, 1, -10), 3.4f)),
                ("_RaysphereLayerMask", (LayerMask)(1 << FightPrefabs.CoinLayer)));

            var spots = Obj("FightSpots", root);
            Add<Canvas>(spots);
            var coverCanvas = Obj("WorldUpCanvas", root);
            Add<Canvas>(coverCanvas);
            // The cover starts inactive under its own canvas.
            var cover = Obj("WorldUpCover", coverCanvas, false);
            cover.AddComponent<Image>().sprite = new Sprite("Black");
            Add<WorldUpCover>(cover);

            return Add<FightManager>(root, ("_FightCameraController", cameras),
                ("_EnemyDroppedCoinPoolController", Pool("EnemyCoinPool", root, FightPrefabs.Coin.GetComponent<FightDroppedCoin>())),
                ("_IdleMoneyDroppedCoinPoolController", Pool("IdleMoneyCoinPool", root, FightPrefabs.Coin.GetComponent<FightDroppedCoin>())),
                ("_ExpUpCommPoolController", Pool("ExpUpCommPool", root, FightPrefabs.ExpPopup.GetComponent<ExpUpComm>())),
                ("_LevelUpParticlePrefab", FightPrefabs.LevelUpParticle),
                ("_SpotForProtagonist", Obj("SpotForProtagonist", spots, new Vector3(300, 1450, 0)).transform),
                ("_SpotForEnemy", Obj("SpotForEnemy", spots, new Vector3(780, 1450, 0)).transform),
                ("_SpotForIdleMoneyLoot", Obj("SpotForIdleMoneyLoot", spots, new Vector3(540, 1350, 0)).transform),
                ("_ProtagonistCamAnchor", anchor.transform),
                ("_WorldUpCover", Add<Animator>(cover).Clip(null, 1f, "Evt_AllBlack").Clip("Disappear", 0.5f, "Evt_AllClear").Clip("Disappear", 0.6f)));
        }

        /// <summary>
        /// Pose cameras are disabled so only the used camera renders; each one just carries a local
        /// position and an orthographic size.
        /// </summary>
        static Camera Pose(string name, GameObject parent, Vector3 localPosition, float size) {
            var pose = Add<Camera>(Obj(name, parent, localPosition));
            pose.orthographicSize = size;
            pose.enabled = false;
            return pose;
        }

        static PoolController Pool(string name, GameObject parent, MonoBehaviour prefab) => Add<PoolController>(name, parent, ("_Prefab", prefab));
    }
}

// The merge board's prefabs: the tile and the five MergeItem kinds (box, bonus, gift, order, gem) with their particles and clips.
using UnityEngine;
using UnityEngine.UI;
using Merge;

namespace MergeFight.Example {
    public static class BoardPrefabs {
        /// <summary>
        /// Tiles, particles and every child renderer use this layer; BoardScene's raycast mask
        /// leaves it out, so tile colliders are not hit by that raycast.
        /// </summary>
        public const int ViewLayer = 9;
        /// <summary>
        /// Only item roots, which carry the item collider, use this layer; BoardScene builds its
        /// raycast mask from it as 1 &lt;&lt; 10 = 1024.
        /// </summary>
        public const int ItemLayer = 10;
        public static readonly Vector2 TileSize = new Vector2(1f, 1f);

        public static GameObject Tile;
        public static MergeItem Box, Bonus, Gift, Order, Item;
        public static ParticleSystem EvolveParticle, BoxParticle, BonusParticle;

        /// <summary>
        /// The particles are assigned before the item prefabs because MakeItem's setup reads
        /// EvolveParticle, BoxParticle and BonusParticle. The four chest kinds pass true; only the
        /// gem passes false.
        /// </summary>
        public static void Create() {
            EvolveParticle = Particle("EvolveParticle");
            BoxParticle = Particle("BoxUnlockParticle");
            BonusParticle = Particle("BonusUnlockParticle");
            Tile = Wire.Prefab("Tile", MakeTile);
            Box = MakeItem("BoxItem", true);
            Bonus = MakeItem("BonusItem", true);
            Gift = MakeItem("GiftItem", true);
            Order = MakeItem("OrderItem", true);
            Item = MakeItem("GemItem", false);
        }

        static ParticleSystem Particle(string name) {
            return Wire.Prefab(name, go => {
                go.layer = ViewLayer;
                go.AddComponent<ParticleSystem>();
                go.AddComponent<Animator>().Clip(null, 1f);
            }).GetComponent<ParticleSystem>();
        }

        static void MakeTile(GameObject go) {
            go.layer = ViewLayer;
            go.AddComponent<BoxCollider2D>().size = TileSize;
            var animator = go.AddComponent<Animator>().Clip("UpdateSprites", 0.2f, "Evt_SwitchSprites");
            var main = Renderer("Main", go, "TileMain", 50);
            var grass = Renderer("Grass", go, "TileGrass", 51);
            // Sorting orders 50 to 53 stack main, grass, mergeable and current from back to front,
            // and the last two start inactive.
            var mergeable = Renderer("Mergeable", go, "TileMergeable", 52, false).gameObject;
            var current = Renderer("Current", go, "TileCurrent", 53, false).gameObject;
            Wire.Add<MergeTile>(go, ("_MainRenderer", main), ("_GrassRenderer", grass), ("_MainAnimator", animator),
                ("_Mergeable", mergeable), ("_Current", current));
        }

        static MergeItem MakeItem(string name, bool chest) {
            return Wire.Prefab(name, go => {
                go.layer = ItemLayer;
                var collider = go.AddComponent<BoxCollider2D>();
                // The item collider is 90% of a tile, 0.9 by 0.9 units.
                collider.size = TileSize * 0.9f;
                var animator = go.AddComponent<Animator>().Clip("Drop", 0.4f, "Evt_OnItemDrop");
                // The shadow uses sorting order 99 and is active only for chests; gems still get
                // the shadow object, but it is hidden.
                var shadow = Renderer("ChestShadow", go, "ChestShadow", 99, chest);
                // No sprite name is passed, so Renderer leaves the sprite unset; chests and gems
                // differ here only in which MergeItem sorting constant the icon gets.
                var icon = Renderer("Icon", go, null, chest ? MergeItem.SORTING_ORDER_BOXDROP : MergeItem.SORTING_ORDER_NORMAL);
                var damage = Wire.Add<Text>("ItemDamageText", go);
                damage.gameObject.layer = ViewLayer;
                Wire.Add<MergeItem>(go, ("_Renderer", icon), ("_Animator", animator), ("_Collider", collider),
                    ("_ParticleSystem", EvolveParticle), ("_BoxParticleSystem", BoxParticle), ("_BonusParticleSysem", BonusParticle),
                    ("_DamageText", damage), ("_ChestShadow", shadow));
            }).GetComponent<MergeItem>();
        }

        /// <summary>
        /// Creates a named child of parent, active unless told otherwise, with a SpriteRenderer on
        /// ViewLayer. A null sprite name skips the sprite, so the caller can leave it empty.
        /// </summary>
        static SpriteRenderer Renderer(string name, GameObject parent, string sprite, int order, bool active = true) {
            var renderer = Wire.Add<SpriteRenderer>(Wire.Obj(name, parent, active));
            renderer.gameObject.layer = ViewLayer;
            if (sprite != null) renderer.sprite = new Sprite(sprite);
            renderer.sortingOrder = order;
            return renderer;
        }
    }
}

// The fight's prefabs as the editor saved them: enemies and bosses, the hero per player level, weapon, projectile and hit particle per gem, coin and pop-ups.
using System;
using System.Collections.Generic;
using Fight;
using UnityEngine;
using UnityEngine.UI;
using static MergeFight.Example.Wire;

namespace MergeFight.Example {
    public static class FightPrefabs {
        /// <summary>
        /// FightScene's camera controller uses 1 &lt;&lt; 11 = 2048 as its raycast mask, so that
        /// raycast looks only at the coin layer.
        /// </summary>
        public const int CoinLayer = 11;
        public static GameObject DeathParticle, Coin, ExpPopup, Floater, LevelUpParticle;
        /// <summary>
        /// Caches the per-world, per-level and per-gem prefabs, keyed by prefab name.
        /// </summary>
        static readonly Dictionary<string, GameObject> _made = new Dictionary<string, GameObject>();

        /// <summary>
        /// Clearing the cache first makes the next Enemy, Boss, Protagonist, Weapon, Projectile or
        /// HitParticle call build a new prefab. Floater is built before any enemy because MakeEnemy
        /// reads it. GameData's enemies read DeathParticle, so this must run before
        /// GameData.Create.
        /// </summary>
        public static void Create() {
            _made.Clear();
            Floater = Prefab("DamageFloater", go => Add<DamageFloater>(go, ("_MainAnimator", Add<Animator>(go).Clip(null, 0.8f, "Evt_Finished")), ("_Text", Add<Text>("DamageFloaterText", go))));
            // The death particle prefab is saved inactive.
            DeathParticle = Prefab("DeathParticle", go => { Add<ParticleSystem>(go); Add<Animator>(go).Clip(null, 1f); go.SetActive(false); });
            Coin = Prefab("Coin", go => {
                go.layer = CoinLayer;
                go.AddComponent<SpriteRenderer>().sprite = new Sprite("Coin");
                Add<BoxCollider2D>(go).size = new Vector2(0.6f, 0.6f);
                Add<FightDroppedCoin>(go);
            });
            ExpPopup = Prefab("ExpUpComm", go => {
                var sparkles = Add<ParticleSystem>("Sparkles", go);
                Add<ExpUpComm>(go, ("_LayerGameObjects", new[] { go, sparkles.gameObject }), ("_ParticleSystems", new[] { sparkles }));
            });
            LevelUpParticle = Prefab("LevelUpParticle", go => Add<ParticleSystem>(go));
        }

        /// <summary>
        /// Regular enemies are centred 0.8 units up and bosses 1.4 units up. MakeEnemy scales that
        /// centre for the health bar (×2.2, giving 1.76 or 3.08) and for the damage floaters (×1.8,
        /// giving 1.44 or 2.52).
        /// </summary>
        public static GameObject Enemy(int world) => Made("Enemy" + world, name => MakeEnemy(name, new Vector3(0, 0.8f, 0)));
        public static GameObject Boss(int world) => Made("Boss" + world, name => MakeEnemy(name, new Vector3(0, 1.4f, 0)));

        /// <summary>
        /// The cache key doubles as the sprite name, so Protagonist(2) builds and caches
        /// "Protagonist2" only once. The animator sits on the child Rig, and the events component
        /// on that same Rig is given both the animator and the hero appearance.
        /// </summary>
        public static GameObject Protagonist(int playerLevel) => Made("Protagonist" + playerLevel, name => Prefab(name, go => {
            go.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
            var rig = Obj("Rig", go);
            var animator = Add<Animator>(rig).Clip("Attack", 0.25f, "Evt_AutoAttackAnimationShoot").Clip("Attack", 0.4f, "Evt_AutoAttackAnimationFinished");
            var hero = Add<ProtagonistAppearance>(go, ("_MainAnimator", animator), ("_WeaponParent", Obj("WeaponParent", go, new Vector3(0.4f, 0.6f, 0)).transform),
                ("_ProjectileSpawnParent", Obj("ProjectileSpawn", go, new Vector3(0.5f, 1f, 0)).transform), ("_ProjectileStartPos", Obj("ProjectileStart", go, new Vector3(0.6f, 1.1f, 0)).transform));
            Add<ProtagonistAppearanceAnimatorEvents>(rig, ("_MainAnimator", animator), ("_Target", hero));
        }));

        public static GameObject Weapon(int gemLevel) => Made("Weapon" + gemLevel, name => Prefab(name, go => {
            go.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
            Add<ProtagonistWeaponAppearance>(go, ("_ParentParticleSystem", Add<ParticleSystem>("Glow", go)));
        }));

        public static GameObject Projectile(int gemLevel) => Made("Projectile" + gemLevel, name => Prefab(name, go => {
            go.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
            // Both curve sets run from (0,0) to (1,1) and differ only in Y: linear in the first,
            // ease-in-out in the second.
            Add<AttackVisualEffect>(go, ("_Animator", Add<Animator>(go)), ("_AnimationCurves", new[] {
                new Vector3AnimationCurve { X = AnimationCurve.Linear(0, 0, 1, 1), Y = AnimationCurve.Linear(0, 0, 1, 1), Z = AnimationCurve.Linear(0, 0, 1, 1) },
                new Vector3AnimationCurve { X = AnimationCurve.Linear(0, 0, 1, 1), Y = AnimationCurve.EaseInOut(0, 0, 1, 1), Z = AnimationCurve.Linear(0, 0, 1, 1) } }));
        }));

        public static GameObject HitParticle(int gemLevel) => Made("HitParticle" + gemLevel, name => Prefab(name, go => {
            Add<Fight.HitParticle>(go, ("_UppermostParticleSystem", Add<ParticleSystem>(go)));
            Add<Animator>(go).Clip(null, 0.5f);
        }));

        /// <summary>
        /// The projectile and hit particle targets sit at the centre itself.
        /// </summary>
        static GameObject MakeEnemy(string name, Vector3 center) => Prefab(name, go => {
            go.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
            var rig = Obj("Rig", go);
            var animator = Add<Animator>(rig).Clip("WalkIn", 1f, "Evt_WalkInFinished").Clip("Death", 0.6f, "Evt_DeathFinished");
            var enemy = Add<EnemyAppearance>(go, ("_MainAnimator", animator), ("_HealthBarParent", Obj("HealthBar", go, center * 2.2f).transform), ("_DamageFloaterPrefab", Floater),
                ("_DamageFloaterParent", Obj("DamageFloaters", go, center * 1.8f).transform), ("_ProjectileTarget", Obj("ProjectileTarget", go, center).transform),
                ("_HitParticleTarget", Obj("HitParticleTarget", go, center).transform));
            Add<EnemyAppearanceAnimatorEvents>(rig, ("_MainAnimator", animator), ("_Target", enemy));
        });

        /// <summary>
        /// make runs only the first time a name is asked for. Until Create clears the cache, later
        /// calls return that same object, so Enemy(0) called twice yields one "Enemy0" prefab while
        /// Boss(0) gets its own "Boss0".
        /// </summary>
        static GameObject Made(string name, Func<string, GameObject> make) {
            if (!_made.TryGetValue(name, out var prefab)) _made[name] = prefab = make(name);
            return prefab;
        }
    }
}

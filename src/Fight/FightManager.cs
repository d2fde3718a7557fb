namespace Fight
{
	using System.Collections;
	using System.Collections.Generic;
	using Galnovia.Pooling;
	using UnityEngine;

	public class FightManager : MonoBehaviour
	{
		public const int PROJECTILE_ANIMATION_COUNT = 7;

		public const int HIT_PARTICLE_COUNT = 7;

		#region Unity Inspector
		[Header("Refs")]
		[SerializeField] private FightCameraController _FightCameraController;
		[SerializeField] private PoolController _EnemyDroppedCoinPoolController;
		[SerializeField] private PoolController _IdleMoneyDroppedCoinPoolController;
        [SerializeField] private GameObject _LevelUpParticlePrefab;
		[SerializeField] private RectTransform _SpotForProtagonist;
		[SerializeField] private RectTransform _SpotForEnemy;
		[SerializeField] private RectTransform _SpotForIdleMoneyLoot;
        [SerializeField] private Transform _ProtagonistCamAnchor;
        [SerializeField] private Animator _WorldUpCover;
        [SerializeField] private PoolController _ExpUpCommPoolController;
        
        [Header("Stats")]
		[SerializeField] private bool _DamageIsSumOfAllItems = true;
		[SerializeField] private float _AttackButtonCooldownMax = 0.2f;
		[SerializeField] private float _DmgMinMultiplier = 0.95f;
		[SerializeField] private float _DmgMaxMultiplier = 1.05f;

		[Header("For Enemy Loot")]
		[SerializeField] private float _CoinsDropMinXOffset = -1f;
		[SerializeField] private float _CoinsDropMaxXOffset = 1f;
		[SerializeField] private float _CoinsDropMinYOffset = -0.6f;
		[SerializeField] private float _CoinsDropMaxYOffset = -0.95f;
		[SerializeField] private float _CoinsLandingDuration = 0.5f;
		[SerializeField] private float _CoinsDelayLyingOnGroundMin = 0.6f;
		[SerializeField] private float _CoinsDelayLyingOnGroundMax = 1f;
		[SerializeField] private float _CoinFlyingDuration = 0.33f;
        [Header("Exp up communicate")]
        [SerializeField] private float _ExpUpCommDelayTime = 0.5f;
        [SerializeField] private float _ExpUpCommFlyTime = 0.33f;

        [Header("For Idle Money Loot")]
		[SerializeField] private float _IdleMoneyCoinsDropMinXOffset = -1f;
		[SerializeField] private float _IdleMoneyCoinsDropMaxXOffset = 1f;
		[SerializeField] private float _IdleMoneyCoinsDropMinYOffset = -0.6f;
		[SerializeField] private float _IdleMoneyCoinsDropMaxYOffset = -0.95f;
		[SerializeField] private float _IdleMoneyCoinsLandingDuration = 0.5f;
		[SerializeField] private float _IdleMoneyCoinsDelayLyingOnGroundMin = 0.6f;
		[SerializeField] private float _IdleMoneyCoinsDelayLyingOnGroundMax = 1f;
		[SerializeField] private float _IdleMoneyCoinFlyingDuration = 0.33f;

		[SerializeField] private float _EveryTenHitsLootSystemDefaultMax = 10f;
        #endregion

        #region Public Properties
        public FightLevelScriptable CurrentLevelScriptable
		{
			// Indexed directly by the GameLogic counters. These must be reset before they exceed
			// the array lengths.
			get => ProgressInfo.FightLevels[GameLogic.CurrentFightLevelInWorld];
		}

		public WaveScriptable CurrentWaveScriptable
		{
			get => ProgressInfo.FightLevels[GameLogic.CurrentFightLevelInWorld].WaveScriptables[GameLogic.CurrentWaveInLevel];
		}

		public bool DamageIsSumOfAllItems => _DamageIsSumOfAllItems;

		public FightCameraController MainFightCameraController => _FightCameraController;

		public float EveryTenHitsLootSystemDefaultMax => _EveryTenHitsLootSystemDefaultMax;

		// NOTE active encounter can differ from this encounter, if previous encounter had run encounters
		public EnemyScriptable CurrentEnemy => _currentEnemy;

		// NOTE active encounter can differ from this encounter, if previous encounter had run encounters
		public EnemyScriptable PreviousEnemy
		{
			get
			{
				// if currently not at the first encounter in wave
				if (GameLogic.CurrentEncounterInWave - 1 >= 0)
				{
					return CurrentWaveScriptable.Encounters[GameLogic.CurrentEncounterInWave - 1].RollForEnemy();
				}

				// if at the first encounter, return the first one
				return CurrentWaveScriptable.Encounters[GameLogic.CurrentEncounterInWave].RollForEnemy();
			}
		}

		public double CurrentEnemyHP => _currentEnemyHP;

		public bool WorldUp => _worldUp;
        #endregion

        #region Private Fields
        private int _currentlyActiveBombCounter;

		private AttackVisualEffect[] _currentlyActiveProjectile;
        private HitParticle[] _currentlyActiveHitParticle;
        private int _currentlyActiveParticleCounter;

		private ProtagonistAppearance _currentlyActiveProtagonist;
		private EnemyAppearance _currentEnemyAppearance;
		private GameObject _currentEnemyDeathParticle;

		private EnemyScriptable _currentEnemy;

		private float _attackCooldown = 1f;
		private bool _enemyReady = false;
		private bool _paused = false;

		private float _fightButtonCooldown;

		//cache
		private Dictionary<string, EnemyAppearance> _existingEnemyPrefabInstance;
		private Dictionary<string, GameObject> _existingEnemyDeathParticles;

		private double _currentEnemyHP = -1;
		private bool _canFight = true;

		private List<FightDroppedCoin> _currentlyActiveCoins;

        private bool _playerLevelLoaded;

		private ParticleSystem _levelUpParticle;

		private float _tenHitsLootSystemCounter;

		private Vector3 _spotForProtagonistWorldPoint;
		private Vector3 _spotForEnemyWorldPoint;
		private Vector3 _spotForIdleMoneyLootPoint;

		private bool _worldUp = false;
		private bool _coinsArrived = false;
		#endregion

		#region Unity Methods
		private void Awake()
		{
			Application.targetFrameRate = 60;

			_currentlyActiveCoins = new List<FightDroppedCoin>();

			GameLogic.RegisterCurrentFightManager(this);
		}

		private void Start()
		{
			Application.targetFrameRate = 60;

			UpdateWorldPositionsBasedOnResolution();

			GameLogic.CurrentInGameUI.UpdateDamage();
			GameLogic.CurrentInGameUI.UpdateGold(-1, GameLogic.GoldAmount, true);
			GameLogic.CurrentInGameUI.UpdateAscendCurrency(-1, GameLogic.AscendCurrencyAmount, true);

			LoadPlayerLevel();

			// animations max all visible at once
			_currentlyActiveProjectile = new AttackVisualEffect[FightManager.PROJECTILE_ANIMATION_COUNT];
            _currentlyActiveHitParticle = new HitParticle[FightManager.HIT_PARTICLE_COUNT];

			Invoke(nameof(SetNewWeapon), 0.5f);

			// make sure that the merge manager had time to initialize prefs and start the game based on them
			Invoke(nameof(DelayedSpawnPlayer), 0.05f);

			// The first enemy is only rolled here. It is shown later through SpawnEnemy.
			_currentEnemy = CurrentWaveScriptable.Encounters[GameLogic.CurrentEncounterInWave].RollForEnemy();

			_levelUpParticle = Instantiate(_LevelUpParticlePrefab).GetComponent<ParticleSystem>();
			_levelUpParticle.transform.SetParent(this.transform, true);
			_levelUpParticle.gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			GameLogic.UnregisterFightManager(this);
		}

		private void Update()
		{
			// While the application is paused, neither the auto attack nor the item timer advance.
			if (_paused)
				return;

			if (_enemyReady && _canFight && !_worldUp)
			{
				_attackCooldown -= Time.deltaTime;
				// While the cooldown stays at or below zero, this requests the auto-attack
				// animation every frame. ExecuteAttack, called through
				// AutoAttackAnimationFinished, is what resets the cooldown.
				if (_attackCooldown <= 0)
				{
					_currentlyActiveProtagonist.StartAutoAttackAnimation();
				}
			}

			_fightButtonCooldown -= Time.deltaTime;

			if (GameLogic.CurrentMergeManager.TutorialDone)
			{
				_tenHitsLootSystemCounter += Time.deltaTime;
				if (_tenHitsLootSystemCounter >= _EveryTenHitsLootSystemDefaultMax)
				{
					// When the grid is full, the counter is not reset. It stays at the maximum, so
					// the spawn is retried every frame and the notification keeps being raised
					// until a cell frees up.
					if (!GameLogic.CurrentMergeManager.IsGridFull())
					{
						GameLogic.CurrentMergeManager.SpawnNewItem();

						_tenHitsLootSystemCounter = 0;
					}
					else
					{
						GameLogic.CurrentInGameUI.NotificationGridFull(true);
					}
				}

				// The first value is the rounded remainder until the next item, and the second is
				// the fill ratio in 0..1.
				GameLogic.CurrentInGameUI.UpdateClickAmountTenHitsLootSystem(Mathf.RoundToInt(_EveryTenHitsLootSystemDefaultMax - _tenHitsLootSystemCounter), _tenHitsLootSystemCounter / _EveryTenHitsLootSystemDefaultMax);
			}
		}

		public void UpdateWorldPositionsBasedOnResolution()
		{
			_spotForProtagonistWorldPoint = RectTransformUtility.WorldToScreenPoint(null, _SpotForProtagonist.position);
			// The z value is set to the camera's distance, so ScreenToWorldPoint lands on the
			// fight plane. The null camera converts overlay-canvas positions.
			_spotForProtagonistWorldPoint.z = -GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.transform.localPosition.z;
			_spotForProtagonistWorldPoint = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToWorldPoint(_spotForProtagonistWorldPoint);

			_spotForEnemyWorldPoint = RectTransformUtility.WorldToScreenPoint(null, _SpotForEnemy.position);
			_spotForEnemyWorldPoint.z = -GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.transform.localPosition.z;
			_spotForEnemyWorldPoint = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToWorldPoint(_spotForEnemyWorldPoint);

			_spotForIdleMoneyLootPoint = RectTransformUtility.WorldToScreenPoint(null, _SpotForIdleMoneyLoot.position);
			_spotForIdleMoneyLootPoint.z = -GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.transform.localPosition.z;
			_spotForIdleMoneyLootPoint = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToWorldPoint(_spotForIdleMoneyLootPoint);
		}

		public void LoadPlayerLevel()
		{
			if (!_playerLevelLoaded)
			{
				// get the same info as with current exporieance amount, but only show exp
				GameLogic.CurrentInGameUI.UpdateExperience(GameLogic.ExperienceFillAmount);
				GameLogic.CurrentInGameUI.UpdatePlayerLevel(-1, GameLogic.PlayerLevel, true, false);

				GameLogic.CurrentInGameUI.UpdateDamage();
			}
			else
				Debug.LogError("Trying to load player level twice on same FightManager!");
		}

		/// <summary>
		/// Plays level up particle in fight.
		/// </summary>
		public void PlayLevelUpParticle()
		{
			_levelUpParticle.gameObject.SetActive(true);
			_levelUpParticle.Play();
		}
		#endregion

		#region Methods
		public void SetNewWeaponDelayed(float delay)
		{
			Invoke(nameof(SetNewWeapon), delay);
		}

		public void SetNewWeapon()
		{
			if (GameLogic.CurrentMergeManager.CurrentWeapon != null)
			{
				_currentlyActiveProtagonist.RespawnWeapon(GameLogic.CurrentMergeManager.CurrentWeapon.WeaponPrefab);

				for (int i = 0; i < FightManager.PROJECTILE_ANIMATION_COUNT; i++)
				{
					if (_currentlyActiveProjectile[i] != null)
					{
						Destroy(_currentlyActiveProjectile[i].gameObject, 5);
						// The old projectile may still be animating, so it is destroyed after a
						// delay. Clearing the slot makes the next attack rebuild the set.
						_currentlyActiveProjectile[i] = null; // youcold be in process of animating, that's why delayed destroy earlier
					}
				}

                for (int i = 0; i < FightManager.HIT_PARTICLE_COUNT; i++)
				{
					if (_currentlyActiveHitParticle[i] != null)
					{
						Destroy(_currentlyActiveHitParticle[i].gameObject, 2);
						_currentlyActiveHitParticle[i] = null; // youcold be in process of animating, that's why delayed destroy earlier
					}
				}

                GameLogic.CurrentInGameUI.UpdateDamage();
			}
		}

		public void SetNewProtagonist()
		{
			ProtagonistAppearance temp = _currentlyActiveProtagonist;
			// The old protagonist is hidden right away and destroyed 0.1 s later, once the new one
			// has its weapon.
			temp.gameObject.SetActive(false);

			_currentlyActiveProtagonist = Instantiate(GameLogic.CurrentPlayerLevel.PlayerAppearance).GetComponent<ProtagonistAppearance>();
			_currentlyActiveProtagonist.transform.position = _spotForProtagonistWorldPoint;
			_currentlyActiveProtagonist.transform.SetParent(this.transform, true);
			// weapon must be there also
			_currentlyActiveProtagonist.RespawnWeapon(GameLogic.CurrentMergeManager.CurrentWeapon.WeaponPrefab);

			// delayed despawn
			Destroy(temp.gameObject, 0.1f);
		}

		void ExecuteAttack(bool playAnimation)
		{
			// Attacks are ignored during level-up or tutorial stops, during a world change, and
			// before any enemy exists.
			if (GameLogic.CurrentMergeManager.CurrentWeapon != null && _canFight && !_worldUp && _currentEnemyAppearance != null)
			{
				if (playAnimation)
				{
					_currentlyActiveProtagonist.Attack();
				}

				// Projectiles are created lazily, all at once, from the current weapon.
				// SetNewWeapon clears slot 0, so the next attack rebuilds the set with the new
				// weapon's prefab.
				if (_currentlyActiveProjectile[0] == null)
				{
					for (int i = 0; i < FightManager.PROJECTILE_ANIMATION_COUNT; i++)
					{
						_currentlyActiveProjectile[i] = Instantiate(GameLogic.CurrentMergeManager.CurrentWeapon.ProjectilePrefab, _currentlyActiveProtagonist.ProjectileSpawnParent.position, _currentlyActiveProtagonist.ProjectileSpawnParent.rotation).GetComponent<AttackVisualEffect>();
						_currentlyActiveProjectile[i].SetupProjectile(this.transform);

						_currentlyActiveProjectile[i].gameObject.SetActive(false);
					}
					_currentlyActiveBombCounter = 0;
				}

				// Ring buffer. Each attack reuses the next of the PROJECTILE_ANIMATION_COUNT
				// instances and wraps to 0, so up to that many projectiles can be in flight
				// together.
				_currentlyActiveProjectile[_currentlyActiveBombCounter].SetupAttackVisualEffect(_currentlyActiveProtagonist.ProjectileStartPos.position, _currentEnemyAppearance.ProjectileTarget.position);

				_currentlyActiveBombCounter++;
				if (_currentlyActiveBombCounter >= FightManager.PROJECTILE_ANIMATION_COUNT)
				{
					_currentlyActiveBombCounter = 0;
				}

				// The time between auto attacks comes from the upgrade value, in seconds.
				_attackCooldown = (float) ProgressInfo.GetUpgrade("UPGRADE_AUTOATTACKTIME").CurrentUpgradeValue;
			}
		}

		private void OnApplicationPause(bool pause)
		{
			_paused = pause;
		}

		private void DelayedSpawnPlayer()
		{
			_currentlyActiveProtagonist = Instantiate(GameLogic.CurrentPlayerLevel.PlayerAppearance).GetComponent<ProtagonistAppearance>();
			_currentlyActiveProtagonist.transform.position = _spotForProtagonistWorldPoint;
			_currentlyActiveProtagonist.transform.SetParent(this.transform, true);
		}

		public void SpawnEnemy(float delay)
		{
			StartCoroutine(SpawnEnemyCoroutine(delay));
		}

		IEnumerator SpawnEnemyCoroutine(float delay)
		{
			yield return new WaitForSeconds(delay);

			_currentEnemy = CurrentWaveScriptable.Encounters[GameLogic.CurrentEncounterInWave].RollForEnemy();

			RespawnEnemy(_currentEnemy);
		}

		/// <summary>
		/// Respawns enemy from EncounterScriptable. Keeps created instances based on prefab, so performance isn't too bad.<br/>
		/// If enemy has same prefab, only change is color and hp keeping same runtime participants.<br/>
		/// If prefab different, deactivate current, find old created instance or create new if that new one is new one.
		/// </summary>
		public void RespawnEnemy(EnemyScriptable encounter)
		{
			if (_currentEnemyAppearance != null)
			{
				_currentEnemyAppearance.gameObject.SetActive(false);
			}

			if (_existingEnemyPrefabInstance == null)
			{
				_existingEnemyPrefabInstance = new Dictionary<string, EnemyAppearance>();
			}

			if (_existingEnemyDeathParticles == null)
			{
				_existingEnemyDeathParticles = new Dictionary<string, GameObject>();
			}

			// if there are no enemies created previously
			if (_existingEnemyPrefabInstance.Count <= 0)
			{
				CreateNewPrefabInstance(encounter);
			}
			else
			{
				// if there were multiple encounters created, and this enemy didn't have encounter created yet
				if (!_existingEnemyPrefabInstance.ContainsKey(encounter.EnemyPrefab.name))
				{
					CreateNewPrefabInstance(encounter);
				}
				else // if there was already a encounter created, just find it and use it
				{
					_currentEnemyAppearance = _existingEnemyPrefabInstance[encounter.EnemyPrefab.name];
				}
			}

			{ // particles
				if (_existingEnemyDeathParticles.Count <= 0)
				{
					CreateNewDeathParticlePrefabInstance(encounter);
				}
				else
				{
					// if there were multiple encounters created, and this enemy didn't have encounter created yet
					if (!_existingEnemyDeathParticles.ContainsKey(encounter.EnemyDeathParticle.name))
					{
						CreateNewDeathParticlePrefabInstance(encounter);
					}
					else // if there was already a encounter created, just find it and use it
					{
						_currentEnemyDeathParticle = _existingEnemyDeathParticles[encounter.EnemyDeathParticle.name];
					}
				}
			}

			_currentEnemyHP = encounter.EnemyHP;
			_enemyReady = false;

			if (encounter.IsBoss)
			{
				GameLogic.CurrentInGameUI.NotificationBossBattle();
			}

			_currentEnemyAppearance.SetEncounter(encounter);

			_currentEnemyAppearance.WalkIn();

			_currentEnemyAppearance.ForceAnimatorUpdate();
		}

		public void CreateNewDeathParticlePrefabInstance(EnemyScriptable encounter)
		{
			_currentEnemyDeathParticle = Instantiate(encounter.EnemyDeathParticle);
			_currentEnemyDeathParticle.transform.position = _spotForEnemyWorldPoint;
			_currentEnemyDeathParticle.transform.SetParent(this.transform, true);

			_currentEnemyDeathParticle.name = encounter.EnemyDeathParticle.name;

			if (_existingEnemyDeathParticles.ContainsKey(encounter.EnemyDeathParticle.name))
			{
				Debug.LogError("Prefabs for various enemies have same names! (DictionaryKey)");
			}

			// After the error log, Add still throws on a duplicate key.
			_existingEnemyDeathParticles.Add(encounter.EnemyDeathParticle.name, _currentEnemyDeathParticle);
		}

		public void CreateNewPrefabInstance(EnemyScriptable encounter)
		{
			_currentEnemyAppearance = Instantiate(encounter.EnemyPrefab).GetComponent<EnemyAppearance>();
			_currentEnemyAppearance.transform.position = _spotForEnemyWorldPoint;
			_currentEnemyAppearance.transform.SetParent(this.transform, true);

			_currentEnemyAppearance.name = encounter.EnemyPrefab.name;

			if (_existingEnemyPrefabInstance.ContainsKey(encounter.EnemyPrefab.name))
			{
				Debug.LogError("Prefabs for various enemies have same names! (DictionaryKey)");
			}

			// After the error log, Add still throws on a duplicate key.
			_existingEnemyPrefabInstance.Add(encounter.EnemyPrefab.name, _currentEnemyAppearance);
		}

		/// <summary>
		/// Called from animator, that's why public and not self subscribed Unity.Event. Encounter walk in animation to center screen spot finished. 
		/// </summary>
		public void EnemyWalkInFinished()
		{
			_enemyReady = true;
			_fightButtonCooldown = 0;
			
			// A short first delay before the opening auto attack after an enemy has walked in.
			_attackCooldown = 0.37f; // make sure that sword is in down position a little and is not yet grown from ground    

			// The health bar ratio is remaining HP over maximum HP, for example 50 of 200 gives
			// 0.25.
			GameLogic.CurrentInGameUI.SetHealthBar((float)(_currentEnemyHP/_currentEnemy.EnemyHP));
		}

		public void PlayerLevelUpResumeFighting()
		{
			_canFight = true;
		}

		public void PlayerLevelUpStopFighting()
		{
			_canFight = false;
		}

		public void TutorialResumeFighting()
		{
			_canFight = true;
		}

        public void TutorialStopFighting()
        {
            _canFight = false;
        }

        /// <summary>
        /// Makes protagonist camera to turn on or off.
        /// </summary>
        /// <param name="onOff"></param>
        public void TurnProtagonistCam(bool onOff)
        {
            _ProtagonistCamAnchor.transform.position = _spotForProtagonistWorldPoint; // make sure that protagonist is in correct position, but can't be done in awake, as the world offset isn't known yet

            _FightCameraController.TurnProtagonistCam(onOff);
        }

        /// <summary>
        /// Called as events from attack animation.
        /// </summary>
        public void WeaponHit()
		{
			// On the first hit after a weapon change the particle pool is built, then used on the same hit.
			if (_currentlyActiveHitParticle[0] == null)
			{
				for (int i = 0; i < FightManager.HIT_PARTICLE_COUNT; i++)
				{
					_currentlyActiveHitParticle[i] = Instantiate(GameLogic.CurrentMergeManager.CurrentWeapon.HitParticlePrefab).GetComponent<HitParticle>();
					_currentlyActiveHitParticle[i].transform.SetParent(this.transform, true);
					_currentlyActiveHitParticle[i].SetupHitParticle();
				}
			}

			{
				// Same ring-buffer reuse as the projectiles, wrapping at HIT_PARTICLE_COUNT.
				_currentlyActiveHitParticle[_currentlyActiveParticleCounter].UseHitParticle(_currentEnemyAppearance.HitParticleTarget.position);

				_currentlyActiveParticleCounter++;
				if (_currentlyActiveParticleCounter >= FightManager.HIT_PARTICLE_COUNT)
				{
					_currentlyActiveParticleCounter = 0;
				}
			}

			// The particle above plays even when damage is not applied, for example while the
			// enemy is still walking in or fighting is stopped.
			if (_enemyReady && _canFight)
			{
				double damage = GameLogic.CurrentMergeManager.CurrentWeaponDamage;
				Color color = GameLogic.CurrentMergeManager.CurrentWeapon.NormalHitFloaterColor;

				// apply little variance for more impactful look
				damage *= Random.Range(_DmgMinMultiplier, _DmgMaxMultiplier);

				// The crit chance upgrade is compared as a fraction in 0..1. A value of 0.1 crits
				// roughly one hit in ten, and the crit modifier multiplies the already varied
				// damage.
				if (Random.Range(0, 1f) <= (float) ProgressInfo.GetUpgrade("UPGRADE_CRITCHANCE").CurrentUpgradeValue)
				{
					color = GameLogic.CurrentMergeManager.CurrentWeapon.CritHitFloaterColor;
					damage *= (float) ProgressInfo.GetUpgrade("UPGRADE_CRITDAMAGEMOD").CurrentUpgradeValue;
				}

				_currentEnemyAppearance.SendDamageFloater(damage, color);
				_currentEnemyHP -= damage;

				GameLogic.CurrentInGameUI.SetHealthBar((float)(_currentEnemyHP/_currentEnemy.EnemyHP));

				// HP can go below zero here. The enemy takes no more damage, and is only replaced
				// after its death animation calls EnemyDeathAnimationFinished.
				if (_currentEnemyHP <= 0)
				{
					_enemyReady = false;
					_currentEnemyAppearance.DeathAnimation();

					_currentEnemyDeathParticle.transform.position = _currentEnemyAppearance.HitParticleTarget.position;
					_currentEnemyDeathParticle.SetActive(true);
				}
				else
				{
					_currentEnemyAppearance.DamageAnimation();
				}
			}
		}

		/// <summary>
		/// Enemy Death Animation finished, spawn new encounter.
		/// </summary>
		public void EnemyDeathAnimationFinished()
		{
			_worldUp = false;

			GameLogic.EncounterUp();

			// if last encounter
			if (GameLogic.CurrentEncounterInWave >= CurrentWaveScriptable.Encounters.Length)
			{
				GameLogic.EncounterInWaveReset();
				GameLogic.WaveUp();
				GameLogic.CheckAscendAvailability();

				// if last wave
				if (GameLogic.CurrentWaveInLevel >= CurrentLevelScriptable.WaveScriptables.Length)
				{
					GameLogic.WaveInLevelReset();
					GameLogic.FightLevelUp();

					// if no more levels in this world, go to next world
					if (GameLogic.CurrentFightLevelInWorld >= ProgressInfo.FightLevels.Length)
					{
						GameLogic.FightLevelInWorldReset();

						// if not last world
						if (GameLogic.CurrentWorld < ProgressInfo.Worlds.Length - 1)
						{
							GameLogic.WorldUp();
							_worldUp = true;
						}
						else // else last level of last world
						{
							MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.POSITIVE, "End!", "You finished the game. Congratulations!", new MergeGenericPopup.ButtonAction[] {
								new MergeGenericPopup.ButtonAction()
								{
									name = "OK",
									hideOnClick = true,
									action = () =>
									{
										AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
									},
								}
							});
						}
					}
                    else
                    {
                        GameLogic.CurrentInGameUI.NotificationNextLevel(GameLogic.CurrentFightLevel, ProgressInfo.Worlds[GameLogic.CurrentWorld].WorldName);
                    }
                 }
			}

			GameLogic.UpdateProgressHUDIfPossible();

			// Loot is rolled from _currentEnemy and dropped at the current appearance's position.
			// This must happen before SpawnEnemy rerolls the enemy and before the appearance is
			// deactivated below.
			DropLootGold(_currentEnemy.RollForLootGoldAmount(), _currentEnemy.RollForLootGoldVisualCoinsAmount());
			GameLogic.AddExperience(_currentEnemy.RollForExp(), false, _currentEnemyAppearance.transform.position);

			if (Random.Range(0f, 100f) <= _currentEnemy.ChanceToDropBox && !GameLogic.CurrentMergeManager.IsGridFull())
			{
				GameLogic.CurrentMergeManager.SpawnNewItemFromLoot(_currentEnemyAppearance.transform.position);
			}

			_currentEnemyAppearance.gameObject.SetActive(false);

			// On a world change no enemy is spawned here. WorldUpFinishedSpawnEnemy resumes the
			// fight later, and clearing _coinsArrived lets the next arriving coin refresh the
			// cover.
			if (!_worldUp)
				SpawnEnemy(0.01f); // spawn in next frame to make sure that all old references are deregistered
            else
				_coinsArrived = false;
		}

		public void FightButtonPressed()
		{
			if (_fightButtonCooldown <= 0)
			{
				// Attacks are skipped while the weapon deals no damage, for example when no items
				// have been merged yet.
				if (GameLogic.CurrentMergeManager.CurrentWeaponDamage != 0)
				{
					ExecuteAttack(true);

					GameLogic.CurrentInGameUI.AttackButtonAnimatorTriggerPressed();

					_fightButtonCooldown = _AttackButtonCooldownMax;
				}

				// A tap adds one whole unit to the same counter that Update fills with seconds, so
				// taps speed up the free item. Taps count even when the weapon deals no damage.
				_tenHitsLootSystemCounter++;
				if (_tenHitsLootSystemCounter >= _EveryTenHitsLootSystemDefaultMax)
				{
					if (!GameLogic.CurrentMergeManager.IsGridFull())
					{
						GameLogic.CurrentMergeManager.SpawnNewItem();

						_tenHitsLootSystemCounter = 0;
					}
					else
					{
						GameLogic.CurrentInGameUI.NotificationGridFull(true);
					}
				}

				// The cooldown applies to every accepted press, including presses that made no
				// attack.
				_fightButtonCooldown = _AttackButtonCooldownMax;
			}
		}

		public void Evt_TutorialSpamButtonForChests()
		{
			_tenHitsLootSystemCounter++;

			GameLogic.CurrentInGameUI.UpdateClickAmountTenHitsLootSystem(Mathf.RoundToInt(_EveryTenHitsLootSystemDefaultMax - _tenHitsLootSystemCounter), _tenHitsLootSystemCounter / _EveryTenHitsLootSystemDefaultMax);
		}

		public void IdleMoneyDropCoins(double amount)
		{
			// 20 max
			int perFrame = Mathf.RoundToInt(1f * (float) amount / 20);
			if (perFrame < 1)
				perFrame = 1;
			
			for (int i = 0; i < 20; i++)
			{
				IdleMoneyDropLootGoldSingleCoin(amount < perFrame ? amount : perFrame);

				amount -= perFrame;

				// Stops once the amount is used up, so small amounts produce fewer than 20 coins.
				if (amount <= 0)
					break;
			}

			// Any remainder left after 20 coins goes into one final coin.
			if (amount > 0)
				IdleMoneyDropLootGoldSingleCoin(amount);
		}

		public void SpawnExperienceComm(bool fromMergingNewItem, Vector3 position)
		{
			(_ExpUpCommPoolController.GetObject(true) as ExpUpComm).SetupExpUpComm(fromMergingNewItem, position, fromMergingNewItem ? GameLogic.CurrentInGameUI.ExpTargetMergeWorldPoint : GameLogic.CurrentInGameUI.ExpTargetFightWorldPoint, _ExpUpCommDelayTime, _ExpUpCommFlyTime);
        }
        #endregion

        #region Private Methods
        private void IdleMoneyDropLootGoldSingleCoin(double amount)
		{
			(_IdleMoneyDroppedCoinPoolController.GetObject(true) as FightDroppedCoin).SetupDroppedCoin(_spotForIdleMoneyLootPoint, _spotForIdleMoneyLootPoint + new Vector3(Random.Range(_IdleMoneyCoinsDropMinXOffset, _IdleMoneyCoinsDropMaxXOffset), Random.Range(_IdleMoneyCoinsDropMinYOffset, _IdleMoneyCoinsDropMaxYOffset), 0), GameLogic.CurrentInGameUI.GoldTargetWorldPoint, amount, _IdleMoneyCoinsLandingDuration, Random.Range(_IdleMoneyCoinsDelayLyingOnGroundMin, _IdleMoneyCoinsDelayLyingOnGroundMax), _IdleMoneyCoinFlyingDuration);
		}

		/// <summary>
		/// Loot gold system that drops coins near enemy and then flies them to the goldHUD only when they land.
		/// It uses visual coins and split amount so one coin can provide multiple coins worth.
		/// </summary>
		/// <param name="amount">Amount currency in loot</param>
		/// <param name="visualCoins">Amount of visual coins (if amount is less than visualCoins, will shorten to amount)</param>
		private void DropLootGold(double amount, int visualCoins)
		{
			// if there are less coins than amount
			if (visualCoins > amount)
				visualCoins = (int) amount;

			// Example: 25 gold over 10 coins gives FloorToInt(2.5) = 2 per coin. Nine coins carry
			// 2 each (18), and the last coin carries the remaining 7, so the coins always add up
			// to the full amount.
			int perFrame = Mathf.FloorToInt(1f * (float) amount / visualCoins);
			if (perFrame < 1)
			{
				Debug.LogError("Per frame lower than 1!");
			}

			// Every coin but the last gets perFrame. The last one is dropped below with whatever
			// is left, which absorbs the rounding down.
			for (int i = 0; i < visualCoins - 1; i++)
			{
				EnemyDropLootGoldSingleCoin(perFrame);

				amount -= perFrame;
			}

			// left over currency
			if (amount > 0)
				EnemyDropLootGoldSingleCoin(amount);
		}

		/// <summary>
		/// Instantiates and sets up single coin visual effect.
		/// </summary>
		private void EnemyDropLootGoldSingleCoin(double amount)
		{
			(_EnemyDroppedCoinPoolController.GetObject(true) as FightDroppedCoin).SetupDroppedCoin(_currentEnemyAppearance.transform.position, _currentEnemyAppearance.transform.position + new Vector3(Random.Range(_CoinsDropMinXOffset, _CoinsDropMaxXOffset), Random.Range(_CoinsDropMinYOffset, _CoinsDropMaxYOffset), 0), GameLogic.CurrentInGameUI.GoldTargetWorldPoint, amount, _CoinsLandingDuration, Random.Range(_CoinsDelayLyingOnGroundMin, _CoinsDelayLyingOnGroundMax), _CoinFlyingDuration);
		}

		public void AutoAttackAnimationFinished()
		{
			ExecuteAttack(false);
		}

		public void FightDroppedCoinReady(FightDroppedCoin newCoin)
		{
			_currentlyActiveCoins.Add(newCoin);
		}

		public void FightDroppedCoinDone(FightDroppedCoin doneCoin)
		{
			_currentlyActiveCoins.Remove(doneCoin);

			// Only the first coin to finish after a world change rebuilds the cover. The flag
			// keeps later coins from toggling it again.
			if (_worldUp && !_coinsArrived)
			{
				// re show the gameobject to forcibly build the layout groups since else it will be only done after 
				// component is disabled and reenabled which is not nice to look at :(
				_WorldUpCover.gameObject.SetActive(false);

				_WorldUpCover.gameObject.SetActive(true);
				_WorldUpCover.Update(0.001f);

				_coinsArrived = true;
			}
		}

		public void NotificationLevelClearBlack()
		{
			// The cover is only dismissed while a world change is in progress.
			if (_worldUp)
			{
				_WorldUpCover.SetTrigger("Disappear");
			}
		}

		public void WorldUpFinishedSpawnEnemy()
		{
			// Ends the world change, which allows fighting again, and spawns the first enemy of
			// the new world.
			_worldUp = false;
			SpawnEnemy(0.01f);
		}
		
		public void AscendUp()
		{
		}
		#endregion
	}
}

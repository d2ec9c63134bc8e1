/*
 * Base Unity component for creatures: it keeps health, armor and frost in a CreatureData, sends
 * incoming hits through elemental rules and an armor split, and passes damage, death, healing and
 * status changes to virtual hooks that subclasses override. Start sets maximum health from
 * CreatureInfo, scaled by difficulty for enemies, and registers the creature with Level.
 * LateUpdate then runs the hit flash, electrification, burning, freeze timers, distance culling
 * and grid position each frame. SaveObject writes a '='-joined line that LoadObject parses back;
 * dynamically spawned creatures receive that line through SetDynamicLoadString and apply it on
 * their next LateUpdate.
 */
using ZENVOTRO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Implements ISaveable through SaveObject, LoadObject and GetSaveable, and IDynamicSaveable
/// through SaveObject_Dynamic and LoadObject_Dynamic.
/// </summary>
public class Creature : MonoBehaviour, ISaveable, IDynamicSaveable
{
	[Header("Creature")]
	public CreatureInfo info;
	public Transitioner transitioner;
	public Collider creatureCollider;
	public Collider creatureSolidCollider;
	public Transform shadow;
	public Transform visualRoot;
	public Transform weaponCenter;
	public MeshRenderer mainMeshRenderer;
	public NavMeshAgent agent;

	public Rigidbody rigidBody;

	public Transform center;

	[Header("Audio")]
	public AudioSource audioSource;

	[SerializeField]
	protected bool canBePushed = true;

	[SerializeField]
	protected AudioClip[] hurtSounds;

	[SerializeField]
	protected AudioClip soundDie;

	[SerializeField]
	protected AudioClip soundDieBrutal;

	[SerializeField]
	protected int frozenFrame = 3;

	/// <summary>
	/// A negative value means the creature can never be electrified, because Damage and
	/// ApplyElectrified both require it to be at least zero. Otherwise it is the frame index passed
	/// to SetOverrideFrame while the effect lasts.
	/// </summary>
	[SerializeField]
	protected int electrifiedFrame = -1;

	/// <summary>
	/// Runtime health, armor and frost; damage, heals and frost write here, and SaveObject stores
	/// only the current health from it.
	/// </summary>
	protected CreatureData data = new CreatureData();

	/// <summary>
	/// First field of every save line; LoadObject restores it from val[0].
	/// </summary>
	private string uid = "";

	public float GroundShadeValue => this.groundShadeValue;

	protected bool inputLocked;

	protected Creature targetCreature;

	private bool alarmed;

	/// <summary>
	/// Brightness that LevelLoader reports for the creature's rounded cell; UpdateShading applies
	/// it to the mesh colour.
	/// </summary>
	protected float groundShadeValue = 1f;

	protected Vector3 lastDamageDirection;

	protected GroundType groundType;

	protected bool _frozen;

	protected bool _electrified;

	protected bool _burning;

	private float frozenTimer;

	protected WaterCurrent waterCurrent;

	private MaterialPropertyBlock materialPropertyColor;

	/// <summary>
	/// Set when a frozen creature is shattered by a non-freeze hit; from then on Damage pins health
	/// at -63, so Alive stays false.
	/// </summary>
	protected bool shattered;

	protected GameObject stunFx;

	protected bool riseByTriggerOnly;

	private NavMeshPath path;

	private GameObject fxFire;

	/// <summary>
	/// Filled in LateUpdate from the world x and z, each rounded and then raised by 64.
	/// CheckGroundType and DistanceToRoundPos compare it.
	/// </summary>
	protected Vector2Int rPos = Vector2Int.zero;

	protected virtual bool FakeDeath => false;

	public GroundType GroundType => this.groundType;

	/// <summary>
	/// IsOnGroundLayer is constant true, so this returns canBePushed as it stands.
	/// </summary>
	public bool CanBePushed => this.canBePushed && this.IsOnGroundLayer;

	public bool IsPlayer => Level.Player1 == this;

	/// <summary>
	/// Returns -1 when there is no target, so callers have to test for the sign before treating the
	/// value as a range.
	/// </summary>
	protected float DistanceToTargetCreature
	{
		get
		{
			if (!(this.targetCreature == null))
			{
				return (this.targetCreature.LocalTransform.position - this.LocalTransform.position).magnitude;
			}
			return -1f;
		}
	}

	/// <summary>
	/// Strength of the hit flash. PlayHitFx sets it to 1 and LateUpdate lowers it by 7 per second,
	/// so the flash fades in about 0.14 s.
	/// </summary>
	private float _hitValue;

	/// <summary>
	/// Temporary creatures skip Level registration, score, loot drops, divine shards and kill
	/// counting on load.
	/// </summary>
	private bool temporary;

	internal void SetTemporary()
	{
		this.temporary = true;
	}

	public bool Alarmed => this.alarmed;

	public bool CanSpawnSpillFx => this.info.fxSpill != null && this.groundType != GroundType.water;

	protected bool Frozen => this._frozen;

	/// <summary>
	/// Save fields copied in by SetDynamicLoadString; the next LateUpdate applies them and then
	/// clears them.
	/// </summary>
	private string[] dynamicLoadValues;

	public bool PortalSpawned => this.portalSpawned;

	/// <summary>
	/// Zero health counts as dead.
	/// </summary>
	public bool Alive => this.data.currentHealth > 0;

	/// <summary>
	/// Overkill test: with brutalDeathRange 10, health at -10 or lower counts as brutal, so a hit
	/// has to take 10 more points than the creature had left.
	/// </summary>
	public bool BrutallyKilled => this.data.currentHealth <= -this.info.brutalDeathRange;

	private bool portalSpawned;

	/// <summary>
	/// Falls back to Team.Any when no CreatureInfo is assigned.
	/// </summary>
	public Team Team
	{
		get
		{
			if (!this.info)
			{
				return Team.Any;
			}
			return this.info.team;
		}
	}

	public bool FullHealth => this.data.currentHealth >= this.data.maxHealth;

	public bool FullHealthExtra => this.data.currentHealth >= this.data.maxHealth + this.info.maxExtraHealth;

	public bool FullArmor => this.data.currentArmor >= this.info.maxArmor;

	public bool FullArmorExtra => this.data.currentArmor >= this.info.maxArmor + this.info.maxExtraArmor;

	public string UID => this.uid;

	/// <summary>
	/// For example, with moveSpeed 4, buff speeds adding up to 0.25 and a difficulty factor of 0,
	/// the result is 4 × 1.25 = 5, halved to 2.5 while electrified. The agent only receives the new
	/// value when Start, ApplyElectrified, RefreshStats or the end of electrification writes
	/// agent.speed.
	/// </summary>
	public float MovementSpeed => this.info.moveSpeed * (1f + this.GetBuffFactor_Speed() + GameUtil.GetDifficultyEnemyMoveSpeedFactor()) * (this._electrified ? 0.5f : 1f);

	public int MaxHealth => this.data.maxHealth;

	/// <summary>
	/// Adds the summed Damage of every active buff to the base value; the ranged and explosion
	/// values below work the same way.
	/// </summary>
	public int MeleeDamage => this.info.meleeDamage + this.GetBuffValue_Damage();

	public int RangedDamage => this.info.rangedDamage + this.GetBuffValue_Damage();

	public int ExplosionDamage => this.info.explodeDamage + this.GetBuffValue_Damage();

	public virtual bool HasReflectiveShield
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Start point of the sight raycasts, 0.4 units above the pivot.
	/// </summary>
	protected Vector3 RaycastCenter
	{
		get
		{
			return this.LocalTransform.position + Vector3.up * 0.4f;
		}
	}

	public Creature Target => this.targetCreature;

	/// <summary>
	/// Uses the creature's own transform when no weaponCenter is assigned.
	/// </summary>
	public Transform WeaponCenter
	{
		get
		{
			if (!(this.weaponCenter != null))
			{
				return base.transform;
			}
			return this.weaponCenter;
		}
	}

	/// <summary>
	/// Centre of the sphere collider on normal ground. Start replaces the default with the real
	/// centre, and SetGroundType lowers it by waterDepth in water or restores it on dry ground.
	/// </summary>
	private Vector3 startColliderOffset = new Vector3(0f, 0.4f, 0f);

	/// <summary>
	/// Constant true, so every condition that tests it depends only on its other terms.
	/// </summary>
	public bool IsOnGroundLayer => true;

	protected Transform lTransform;

	/// <summary>
	/// lTransform is cached in Start; before that this falls back to base.transform.
	/// </summary>
	public Transform LocalTransform
	{
		get
		{
			if (!this.lTransform)
			{
				return base.transform;
			}
			return this.lTransform;
		}
	}

	private Saveable saveable = new Saveable();

	/// <summary>
	/// When LoadObject has already run (loaded is true), the saved current health is kept and only
	/// the maximum is recomputed. Otherwise the creature starts at full health.
	/// </summary>
	public void Start()
	{
		this.lTransform = base.transform;
		if (this.info != null)
		{
			this.data.maxHealth = this.info.maxHealth;
			if (this.Team == Team.Enemy)
			{
				// Only enemies get difficulty-scaled health; other teams use the raw value from
				// info.
				this.data.maxHealth = GameUtil.AdjustDifficultyHealth(this.info.maxHealth);
			}
			if (!this.loaded)
			{
				this.data.currentHealth = this.data.maxHealth;
			}
		}
		// Falls back to a Collider on the same GameObject when none is assigned.
		if (this.creatureCollider == null)
		{
			this.creatureCollider = base.GetComponent<Collider>();
		}
		if (!this.temporary)
		{
			Level.RegisterCreature(this);
		}
		// Records the sphere collider's centre so that SetGroundType can restore it after the
		// creature leaves water.
		if (this.creatureCollider)
		{
			SphereCollider sphereCollider = this.creatureCollider.GetComponent<SphereCollider>();
			if (sphereCollider)
			{
				this.startColliderOffset = sphereCollider.center;
			}
		}
		if (this.agent)
		{
			this.agent.speed = this.MovementSpeed;
		}
		// Called last, so subclass start-up code sees health, collider and agent speed already
		// set.
		this.OnStart();
	}

	/// <summary>
	/// Switching the solid collider to a trigger takes it out of physical collisions; passing false
	/// makes it solid again.
	/// </summary>
	public void DisableSolidColliderFromNavmesh(bool disable)
	{
		if (this.creatureSolidCollider)
		{
			this.creatureSolidCollider.isTrigger = disable;
		}
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
	{
	}

	protected virtual void OnDebugHit(Vector3 direction)
	{
	}

	protected virtual void OnHealed()
	{
	}

	protected virtual void OnArmored()
	{
	}

	protected virtual void OnKilled()
	{
	}

	protected virtual void OnBrutallyKilled()
	{
	}

	public virtual void OnRotationSet(Vector3 eulerAngles)
	{
	}

	protected virtual void OnLooted(PickupInfo loot, bool countTowardsBonus, bool firstTimeItem = false)
	{
	}

	public virtual void OnTransitioned()
	{
	}

	public virtual void Interupt()
	{
	}

	/// <summary>
	/// Points toward the target; when there is no target it returns world forward.
	/// </summary>
	protected Vector3 TargetDirection
	{
		get
		{
			if (!this.targetCreature)
			{
				return Vector3.forward;
			}
			return (this.targetCreature.lTransform.position - this.LocalTransform.position).normalized;
		}
	}

	/// <summary>
	/// Returns 1000 when there is no target, which acts as out of range for distance checks.
	/// </summary>
	protected float RangeToTarget()
	{
		if (this.targetCreature == null)
		{
			return 1000f;
		}
		return Vector3.Distance(this.targetCreature.lTransform.position, this.LocalTransform.position);
	}

	protected bool TargetInRange(float range)
	{
		if (this.targetCreature == null)
		{
			return false;
		}
		return Vector3.Distance(this.targetCreature.lTransform.position, this.LocalTransform.position) <= range;
	}

	/// <summary>
	/// Casts two rays toward the target. One uses the obstacle mask. The other uses the player
	/// layer when the target is player 0, and the enemy layer otherwise. The target counts as seen
	/// only when the second ray hits something and no obstacle is closer. For example, a wall at 3
	/// units and the player at 5 units gives false.
	/// </summary>
	protected bool TargetInSight(float range)
	{
		if (this.targetCreature == null)
		{
			return false;
		}
		Vector3 targetDirection = this.targetCreature.lTransform.position - this.LocalTransform.position;
		targetDirection.Normalize();
		Physics.Raycast(this.RaycastCenter, targetDirection, out var hitInfo, range, Game.Defines.layers.enemyRangedCheck);
		RaycastHit raycastHit;
		if (this.targetCreature.gameObject == Level.GetPlayer(0).gameObject)
		{
			Physics.Raycast(this.RaycastCenter, targetDirection, out raycastHit, range, Game.Defines.layers.player);
		}
		else
		{
			Physics.Raycast(this.RaycastCenter, targetDirection, out raycastHit, range, Game.Defines.layers.enemy);
		}
		if (raycastHit.collider == null)
		{
			return false;
		}
		if (hitInfo.collider && hitInfo.distance < raycastHit.distance)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Single entry point for damage from a world-space origin. It applies the elemental rules
	/// first, then DamageCreature, then frost buildup.
	/// </summary>
	public void Damage(int amount, Vector3 origin, ElementalEffect elemental = ElementalEffect.none, bool showEffects = true, Projectile projectile = null, Creature attacker = null)
	{
		// While the vehicle controller is active, the player's damage goes to the vehicle in full
		// and the player itself is untouched.
		if (this.IsPlayer && Level.instance.vehicleController.isActiveAndEnabled)
		{
			Level.instance.vehicleController.Damage(amount, origin, elemental, showEffects, projectile, attacker);
			return;
		}
		if (!this.Alive)
		{
			return;
		}
		// Flattens the direction onto the horizontal plane by lifting the creature's position to
		// the origin's height.
		Vector3 flatPosition = this.LocalTransform.position;
		flatPosition.y = origin.y;
		Vector3 damageDirection = (flatPosition - origin).normalized;
		// A projectile's own elemental effect takes priority over the elemental argument.
		ElementalEffect elementalEffect = ((projectile != null) ? projectile.elementalEffect : elemental);
		if (this.Frozen && elementalEffect == ElementalEffect.freeze)
		{
			// Freeze damage on a creature that is already frozen is divided by 2.5 and truncated,
			// with a minimum of 1: a hit of 4 becomes 1 and a hit of 10 becomes 4.
			amount = (int)((float)amount / 2.5f);
			if (amount == 0)
			{
				amount = 1;
			}
		}
		else if (this.Frozen && elementalEffect != ElementalEffect.freeze)
		{
			// Any other hit on a frozen creature shatters it. The amount becomes all remaining
			// health and armor is zeroed, so DamageCreature puts the full amount on health. The
			// mesh is hidden and ice gibs are spawned.
			amount = this.data.currentHealth;
			this.data.currentArmor = 0;
			this.shattered = true;
			this.mainMeshRenderer.gameObject.SetActive(value: false);
			GameUtil.SpawnParticles(Game.Defines.particlesBank.iceGib, 10, this.LocalTransform.position + Vector3.up * 0.3f, new Vector3(0.1f, 0.1f, 0.1f));
		}
		else if (elementalEffect == ElementalEffect.electricity)
		{
			// A negative stormResistance turns electric damage into healing. A resistance of -0.5
			// with a 10-point hit heals 5 and deals nothing. If the product truncates to 0, the
			// hit falls through to normal damage.
			if (this.info.stormResistance < 0f)
			{
				int healAmount = (int)(Mathf.Abs(this.info.stormResistance) * (float)amount);
				if (healAmount > 0)
				{
					this.Heal(healAmount, false);
					return;
				}
			}
			if (this.Alive && !this._electrified && this.electrifiedFrame >= 0)
			{
				this._electrified = true;
				this._elecTimer = 0f;
				if (this.CreatureMeshAnimator)
				{
					this.CreatureMeshAnimator.SetOverrideFrame(this.electrifiedFrame);
				}
			}
		}
		// Frost is added only after the damage and only if the creature survived it.
		this.DamageCreature(amount, damageDirection, showEffects, projectile, attacker);
		if (this.info.canBeFrozen && this.Alive && !this.Frozen && elementalEffect == ElementalEffect.freeze)
		{
			// Frost grows by the amount times the projectile's factor. Freezing starts at
			// maxHealth / 3 using integer division, so a maximum of 100 freezes at 33 frost.
			this.data.currentFrost += (float)amount * (projectile ? projectile.elemenetalEffectFactor : 1f);
			if (this.data.currentFrost >= (float)(this.data.maxHealth / 3))
			{
				this.SetFrozen(@set: true);
			}
		}
		// Runs after DamageCreature so that the death handling sees the real loss before health is
		// fixed at -63.
		if (this.shattered)
		{
			this.data.currentHealth = -63;
		}
	}

	/// <summary>
	/// Overload for damage without elemental effects. A null origin makes the damage direction
	/// point straight up.
	/// </summary>
	public void Damage(int amount, Transform origin, Creature attacker = null)
	{
		if (!this.Alive)
		{
			return;
		}
		Vector3 damageDirection = Vector3.up;
		if (origin)
		{
			Vector3 flatPosition = this.LocalTransform.position;
			flatPosition.y = origin.position.y;
			damageDirection = (flatPosition - origin.position).normalized;
		}
		this.DamageCreature(amount, damageDirection, true, null, attacker);
	}

	/// <summary>
	/// Applies modifiers in this order: difficulty scaling for the player team, the reflective
	/// shield (which pushes the attacker back and cancels the hit), the Easy reduction, fire-shield
	/// halving of impact projectiles, then the CanBeDamaged gate. Only after those does it split
	/// the damage between armor and health and run either the death path or the hurt path.
	/// </summary>
	protected void DamageCreature(int amount, Vector3 damageDirection, bool showEffects = true, Projectile projectile = null, Creature attacker = null)
	{
		if (!this.Alive)
		{
			return;
		}
		if (this.Team == Team.Player)
		{
			amount = GameUtil.AdjustDifficultyDamage(amount);
			if (this.HasReflectiveShield)
			{
				if (attacker)
					PushManager.Push(attacker.transform, 1.5f, 3f, (attacker.transform.position - base.transform.position).normalized);
				Level.Player1.fader.Blink(Color.white);
				SoundPlayer.PlaySound(Game.Sounds.reflect, Random.Range(0.9f, 1.1f));
				return;
			}
		}
		if (this.IsPlayer && LiveData.CurrentDifficulty == Difficulty.Easy)
		{
			// On Easy the player keeps 40% of the hit: 10 damage becomes 10 - 6 = 4.
			amount -= (int)((float)amount * 0.6f);
		}
		if (projectile && projectile.elementalEffect == ElementalEffect.impact && this.IsPlayer && Level.Player1.consumableInterface.FireShield)
		{
			amount /= 2;
		}
		if (!this.CanBeDamaged())
		{
			this.OnDebugHit(damageDirection);
			return;
		}
		this.lastDamageDirection = damageDirection;
		this.SetAlarmed(value: true);
		// While armor is up, half of the hit goes to armor and half to health, using integer
		// division, so an odd point is lost: 7 becomes 3 and 3.
		int healthTaken = amount / 2;
		int armorTaken = amount / 2;
		if (!this.Frozen && this.hurtSounds.Length != 0)
		{
			int hurtSoundIndex = Random.Range(0, this.hurtSounds.Length);
			SoundPlayer.PlaySound(this.audioSource, this.hurtSounds[hurtSoundIndex]);
		}
		if (this.data.currentArmor > 0)
		{
			this.data.currentArmor -= armorTaken;
			if (this.data.currentArmor < 0)
			{
				// When the armor's half overshoots, the excess moves onto health. For example,
				// armor 2 and a 10-point hit give armorTaken 5 and armor -3. Health then takes 5 +
				// 3 = 8, armorTaken is corrected to 2, and armor is set to 0.
				int armorOverflow = Mathf.Abs(this.data.currentArmor);
				healthTaken += armorOverflow;
				armorTaken += this.data.currentArmor;
				this.data.currentArmor = 0;
			}
		}
		else
		{
			// With no armor left, the whole amount goes to health.
			healthTaken = amount;
			armorTaken = 0;
		}
		this.data.currentHealth -= healthTaken;
		if (this.data.currentHealth <= 0)
		{
			// Death sequence: disable the hit collider, clear the override frame and hit flash,
			// run _OnKilled, unfreeze, stop and disable the agent, record the kill for non-player
			// teams, handle a brutal kill, then roll for loot.
			this.creatureCollider.enabled = false;
			if (this.CreatureMeshAnimator)
			{
				this.CreatureMeshAnimator.ClearOverrideFrame();
			}
			this._electrified = false;
			this.ClearMaterialColor();
			this.SetHitFxValue(0f);
			this._OnKilled();
			if (this.Frozen)
			{
				this.SetFrozen(@set: false);
			}
			if (this.agent)
			{
				if (this.agent.enabled)
				{
					this.Agent_Stop();
				}
				this.agent.enabled = false;
			}
			if (this.Team != Team.Player)
			{
				if (LiveData.IsStudioLevel)
				{
					ProfileManager.IncreaseStat(StatisticType.enemiesKilled);
				}
				Level.Player1.OnEnemyKilled(this);
			}
			if (this.BrutallyKilled)
			{
				if (LiveData.IsStudioLevel)
				{
					ProfileManager.IncreaseStat(StatisticType.enemiesGibbed);
				}
				this.SpawnBrutalDeathParticles(Vector3.zero);
				this.OnBrutallyKilled();
			}
			// One roll against dropChance drops every entry in dropOnDeath. Each pickup is marked
			// to ignore the bonus and plays its drop animation.
			if (!this.temporary && this.IsOnGroundLayer && this.info.dropOnDeath != null && this.info.dropOnDeath.Length != 0 && Random.value <= this.info.dropChance)
			{
				PickupInfo[] dropOnDeath = this.info.dropOnDeath;
				foreach (PickupInfo dropInfo in dropOnDeath)
				{
					Pickup pickup = Object.Instantiate(dropInfo.prefab, GameUtil.RandomPositionInRange(this.lTransform.position, 0.1f, 0.1f), Quaternion.identity).GetComponent<Pickup>();
					if (pickup)
					{
						pickup.IgnoreBonus();
						pickup.PlayDropAnimation();
					}
				}
			}
		}
		else
		{
			// A surviving creature flashes and receives the amounts taken through OnDamaged.
			this.PlayHitFx();
			this.OnDamaged(damageDirection, healthTaken, armorTaken, showEffects, attacker);
		}
	}

	/// <summary>
	/// Kill bookkeeping for deaths that do not go through DamageCreature. Unlike _OnKilled, it
	/// raises the divine sequence whenever the creature is real, without checking the player's
	/// divine inventory.
	/// </summary>
	protected void ForceOnKillStatsProcess()
	{
		if (this.Team != Team.Player)
		{
			if (LiveData.IsStudioLevel)
			{
				ProfileManager.IncreaseStat(StatisticType.enemiesKilled);
			}
			Level.Player1.OnEnemyKilled(this);
			if (!this.FakeDeath && !this.temporary)
			{
				Level.GetPlayer(0).AddScore(this.info.baseScore);
				Level.UnregisterCreature(this);
				Level.IncreaseDivineSequence();
			}
		}
	}

	protected virtual void OnEnableSystems(bool enable)
	{
	}

	/// <summary>
	/// The subclass hook runs before the agent is switched.
	/// </summary>
	internal void EnableSystems(bool enable)
	{
		this.OnEnableSystems(enable);
		if (this.agent != null)
		{
			this.agent.enabled = enable;
		}
	}

	protected virtual bool CanDropLootOnDeath()
	{
		return true;
	}

	/// <summary>
	/// Adds frost without dealing damage. At the maxHealth / 3 threshold it freezes the creature;
	/// if the creature is already frozen, it resets the freeze to a full 6 seconds instead.
	/// </summary>
	public void ApplyFrost(float amount)
	{
		if (!this.info.canBeFrozen)
		{
			return;
		}
		if (!this.Alive)
		{
			return;
		}
		this.data.currentFrost += amount;
		if (this.data.currentFrost >= (float)(this.data.maxHealth / 3))
		{
			if (!this.Frozen)
			{
				this.SetFrozen(@set: true);
			}
			else
			{
				this.frozenTimer = 6f;
			}
		}
	}

	protected virtual bool CanBeStunned
	{
		get
		{
			return false;
		}
	}

	protected virtual Vector3 stunFxOffset
	{
		get
		{
			return Vector3.up * 0.7f;
		}
	}

	protected virtual void OnStun()
	{
	}

	/// <summary>
	/// Creates the stun effect as a child once, at stunFxOffset, and later stuns only reactivate
	/// it; nothing in this class hides it again.
	/// </summary>
	public void Stun()
	{
		if (!this.CanBeStunned)
		{
			return;
		}
		this.OnStun();
		if (this.stunFx == null)
		{
			this.stunFx = Object.Instantiate(Game.Defines.stunFx, base.transform);
			this.stunFx.transform.localPosition = this.stunFxOffset;
		}
		else
		{
			this.stunFx.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Refused when info forbids burning, or when this is the player and a fire shield is active.
	/// </summary>
	public void ApplyBurning()
	{
		if (!this.info.canBurn)
		{
			return;
		}
		if (this.IsPlayer && Level.Player1.consumableInterface.FireShield)
		{
			return;
		}
		this.SetBurning(@set: true);
	}

	/// <summary>
	/// Unlike the electric branch of Damage, this also pushes the halved MovementSpeed to the agent
	/// right away. It does not check Alive.
	/// </summary>
	public void ApplyElectrified()
	{
		if (!this._electrified && this.electrifiedFrame >= 0)
		{
			this._electrified = true;
			this._elecTimer = 0f;
			if (this.CreatureMeshAnimator)
			{
				this.CreatureMeshAnimator.SetOverrideFrame(this.electrifiedFrame);
			}
			if (this.agent)
			{
				this.agent.speed = this.MovementSpeed;
			}
		}
	}

	/// <summary>
	/// Puts out any fire before the subclass hook runs. Real creatures award their base score and
	/// are unregistered. When the player has DivineTouch and divine power is not full, every kill
	/// advances the sequence, and a shard drops if Level reported a divine sequence before that
	/// increase.
	/// </summary>
	private void _OnKilled()
	{
		this.SetBurning(@set: false);
		this.OnKilled();
		if (this.creatureSolidCollider)
		{
			this.creatureSolidCollider.enabled = false;
		}
		if (!this.FakeDeath && !this.temporary)
		{
			Level.GetPlayer(0).AddScore(this.info.baseScore);
			Level.UnregisterCreature(this);
		}
		if (!this.temporary && this.IsOnGroundLayer && Level.Player1.Inventory.DivineTouch && !Level.Player1.Inventory.DivinePowerFull)
		{
			if (Level.IsDivineSequence)
			{
				Pickup shard = Object.Instantiate(Game.Defines.entitiesBank.divineShard.prefab, GameUtil.RandomPositionInRange(this.lTransform.position, 0.5f, 0.5f), Quaternion.identity).GetComponent<Pickup>();
				if (shard)
				{
					shard.PlayDropAnimation();
				}
			}
			Level.IncreaseDivineSequence();
		}
	}

	/// <summary>
	/// The healed flag is computed before clamping, so OnHealed fires only if health was below the
	/// cap. With a maximum of 100, current 95 and a heal of 20, health becomes 100 and the hook
	/// fires. The extra cap is maxHealth plus maxExtraHealth, for example 100 + 50 = 150.
	/// </summary>
	public void Heal(int amount, bool extraHealth = false)
	{
		bool healed = (!extraHealth && this.data.currentHealth < this.data.maxHealth) || (extraHealth && this.data.currentHealth < this.data.maxHealth + this.info.maxExtraHealth);
		if (!extraHealth)
		{
			this.data.currentHealth = Mathf.Clamp(this.data.currentHealth + amount, 0, this.data.maxHealth);
		}
		else
		{
			this.data.currentHealth = Mathf.Clamp(this.data.currentHealth + amount, 0, this.data.maxHealth + this.info.maxExtraHealth);
		}
		if (healed)
		{
			this.OnHealed();
		}
	}

	/// <summary>
	/// Same scheme as Heal, but the caps come from info.maxArmor and maxExtraArmor rather than from
	/// data.
	/// </summary>
	public void AddArmor(int amount, bool extraArmor)
	{
		bool armored = (!extraArmor && this.data.currentArmor < this.info.maxArmor) || (extraArmor && this.data.currentArmor < this.info.maxArmor + this.info.maxExtraArmor);
		if (!extraArmor)
		{
			this.data.currentArmor = Mathf.Clamp(this.data.currentArmor + amount, 0, this.info.maxArmor);
		}
		else
		{
			this.data.currentArmor = Mathf.Clamp(this.data.currentArmor + amount, 0, this.info.maxArmor + this.info.maxExtraArmor);
		}
		if (armored)
		{
			this.OnArmored();
		}
	}

	public bool IsMaxHealth(bool extraHealth)
	{
		if (!extraHealth)
		{
			return this.data.currentHealth >= this.data.maxHealth;
		}
		return this.data.currentHealth >= this.data.maxHealth + this.info.maxExtraHealth;
	}

	public int CurrentHealth => this.data.currentHealth;

	public int CurrentArmor => this.data.currentArmor;

	public bool IsMaxArmor(bool extraArmor)
	{
		if (!extraArmor)
		{
			return this.data.currentArmor >= this.info.maxArmor;
		}
		return this.data.currentArmor >= this.info.maxArmor + this.info.maxExtraArmor;
	}

	/// <summary>
	/// Returns false to leave the pickup in the world: ammo at its maximum, consumables at the
	/// player's limit, or health and armor already at their cap. Keys, maps, seer's orbs and
	/// treasure are never refused, and ammo is added before the health and armor check runs.
	/// </summary>
	public bool LootItem(PickupInfo loot, Inventory inventory, bool countTowardsBonus)
	{
		bool firstTimeItem = false;
		if (loot.type == PickupType.ammo && inventory.GetAmmo(loot.ammoType) >= Game.Defines.MaxAmmo(loot.ammoType))
		{
			return false;
		}
		if (loot.type == PickupType.ammo)
		{
			inventory.AddAmmo(loot.ammoType, loot.amount);
		}
		if (loot.type == PickupType.consumable)
		{
			// The usage hint appears for the first consumable ever touched, even if the pickup is
			// then refused.
			if (!inventory.AnyConsumablesFound())
			{
				string keyHint = KeyBindings.hintUseConsumableKey;
				if (Game.ActiveInputType == InputType.GAMEPAD)
				{
					keyHint = "<sprite=10>";
				}
				Notification.Show("Press <color=#FFA636>[" + keyHint + "]</color> to use Consumable");
			}
			if (inventory.GetConsumableCount(loot.consumableType) >= Level.Player1.MaxConsumables)
			{
				return false;
			}
			// Read before AddConsumable so that the first pickup of each type is reported to
			// OnLooted.
			firstTimeItem = !inventory.WasConsumableFound(loot.consumableType);
			inventory.AddConsumable(loot.consumableType, loot.amount);
		}
		if (loot.type == PickupType.key)
		{
			inventory.AddKey(loot.keyType, loot.amount);
			PlayerController playerController = base.GetComponent<PlayerController>();
			if (playerController)
			{
				playerController.hud.ShowKey(true, loot.keyType);
			}
		}
		if (loot.type == PickupType.special && loot.specialType == SpecialType.map)
		{
			Notification.Show("Secrets revealed on your map");
			inventory.AddMap();
		}
		if (loot.type == PickupType.special && loot.specialType == SpecialType.seersorb)
		{
			Notification.Show("Invisible paths revealed");
			inventory.AddSeersOrb();
		}
		bool isHealthLoot = loot.type == PickupType.health || loot.type == PickupType.healthExtra;
		bool isArmorLoot = loot.type == PickupType.armor || loot.type == PickupType.armorExtra;
		// Only health and armor types are refused here; normal and extra variants are checked
		// against their own caps.
		if ((isHealthLoot || isArmorLoot) && ((isHealthLoot && this.IsMaxHealth(loot.type == PickupType.healthExtra)) || (isArmorLoot && this.IsMaxArmor(loot.type == PickupType.armorExtra))))
		{
			return false;
		}
		if (loot.type == PickupType.health)
		{
			this.Heal(loot.amount, false);
		}
		if (loot.type == PickupType.healthExtra)
		{
			this.Heal(loot.amount, extraHealth: true);
		}
		if (loot.type == PickupType.armor)
		{
			this.AddArmor(loot.amount, false);
		}
		if (loot.type == PickupType.armorExtra)
		{
			this.AddArmor(loot.amount, extraArmor: true);
		}
		if (loot.TreasureLoot)
		{
			// The old total is captured so the HUD can animate from it to the new total.
			uint treasureCollected = Level.TreasureCollected;
			Level.AddTreasure(loot.treasureValue);
			Hud.SetGold_Animated(treasureCollected, Level.TreasureCollected);
		}
		// Runs only for accepted loot.
		this.OnLooted(loot, countTowardsBonus, firstTimeItem);
		return true;
	}

	public void LockInput(bool lockInput = true)
	{
		this.inputLocked = lockInput;
		this.OnInputLocked(lockInput);
	}

	protected virtual void OnInputLocked(bool locked)
	{
	}

	public virtual CameraFader GetFader()
	{
		return null;
	}

	public virtual bool CanBeDamaged()
	{
		return true;
	}

	public virtual bool IsInvisible()
	{
		return false;
	}

	/// <summary>
	/// Divides by the difficulty-adjusted maximum. SpawnFx_Damaged uses the result for its decal
	/// roll.
	/// </summary>
	public float GetHealthPercent()
	{
		return (float)this.data.currentHealth / (float)GameUtil.AdjustDifficultyHealth(this.data.maxHealth);
	}

	/// <summary>
	/// With setToSaveable, the Saveable's ID is changed as well.
	/// </summary>
	public void SetUid(string uid, bool setToSaveable = false)
	{
		if (setToSaveable)
		{
			this.saveable.SetID(uid);
		}
		this.uid = uid;
	}

	protected virtual void OnAlarmed()
	{
	}

	protected virtual void OnDeAlarmed()
	{
	}

	/// <summary>
	/// Only real changes fire hooks. Alarming flags the creature for saving; calming clears the
	/// target.
	/// </summary>
	public void SetAlarmed(bool value = true)
	{
		if (this.alarmed != value)
		{
			this.alarmed = value;
			if (value)
			{
				SaveGame.FlagSaveable(this);
				this.OnAlarmed();
				return;
			}
			this.targetCreature = null;
			this.OnDeAlarmed();
		}
	}

	/// <summary>
	/// The first current to register stays until that same current clears itself through
	/// ClearWaterCurent.
	/// </summary>
	public void SetWaterCurrent(WaterCurrent current)
	{
		if (!(this.waterCurrent != null))
		{
			this.waterCurrent = current;
		}
	}

	public void ClearWaterCurent(WaterCurrent current)
	{
		if (this.waterCurrent == current)
		{
			this.waterCurrent = null;
		}
	}

	private Vector2Int lastRoundedPos = Vector2Int.zero;


	/// <summary>
	/// Re-reads water and shade only when the rounded cell changes, using the layer that LateUpdate
	/// last computed.
	/// </summary>
	public void CheckGroundType()
	{
		if (this.visualRoot == null)
		{
			return;
		}
		if (!(this.rPos == this.lastRoundedPos))
		{
			this.lastRoundedPos = this.rPos;
			if (LevelLoader.IsWater(this.rPos, this.lastLayer))
			{
				this.SetGroundType(GroundType.water);
			}
			else
			{
				this.SetGroundType(GroundType.normal);
			}
			this.groundShadeValue = LevelLoader.GetShadeGroundValue(this.rPos);
		}
	}

	protected virtual void OnGroundTypeSet()
	{
	}

	/// <summary>
	/// Slides the visual root down by waterDepth (0.3 without info) in water and back to zero on
	/// land, at speed 7. The sphere collider follows the same offset for everyone but the player.
	/// </summary>
	protected void SetGroundType(GroundType type)
	{
		if (this.visualRoot == null)
		{
			return;
		}
		if (this.groundType != type)
		{
			this.groundType = type;
			if (type == GroundType.normal)
			{
				Vector3 moveOffset = Vector3.zero;
				TransformAnimator.PlayLocalMove(this.visualRoot, moveOffset, 7f);
				if (this.creatureCollider && Level.Player1 != this)
				{
					this.creatureCollider.GetComponent<SphereCollider>().center = this.startColliderOffset;
				}
			}
			else if (type == GroundType.water)
			{
				float waterDepth = ((this.info != null) ? this.info.waterDepth : 0.3f);
				Vector3 waterMoveOffset = Vector3.down * waterDepth;
				TransformAnimator.PlayLocalMove(this.visualRoot, waterMoveOffset, 7f);
				if (Level.Player1 != this)
				{
					SphereCollider sphereCollider = this.creatureCollider.GetComponent<SphereCollider>();
					if (sphereCollider)
					{
						sphereCollider.center = this.startColliderOffset + Vector3.down * ((this.info != null) ? this.info.waterDepth : 0.3f);
					}
				}
			}
			this.OnGroundTypeSet();
		}
	}

	/// <summary>
	/// Height layer from the rounded world y plus 3, updated in LateUpdate and passed to
	/// LevelLoader.IsWater.
	/// </summary>
	private int lastLayer = 3;


	/// <summary>
	/// Grid distance, truncated: a cell offset of (3, 4) gives 5.
	/// </summary>
	private int DistanceToRoundPos(Creature target)
	{
		return (int)(target.rPos - this.rPos).magnitude;
	}

	protected virtual MeshAtlasAnimation CreatureMeshAnimator => null;

	/// <summary>
	/// Starts at -1 so that the first UpdateShading call applies the shade, unless the shade value
	/// is also -1.
	/// </summary>
	private float lastShade = -1f;


	/// <summary>
	/// Maps the flash strength through hitFxCurve and writes it to the animator material's "_Hit"
	/// float.
	/// </summary>
	private void SetHitFxValue(float val)
	{
		if (!(this.CreatureMeshAnimator == null))
		{
			this.CreatureMeshAnimator.MeshMaterial.SetFloat("_Hit", Game.Defines.animationCurves.hitFxCurve.Evaluate(val));
		}
	}

	protected virtual void OnLateUpdate()
	{
	}

	private void LateUpdate()
	{
		if (this._hitValue > 0f)
		{
			this._hitValue -= 7f * Time.deltaTime;
			this.SetHitFxValue(this._hitValue);
		}
		// Electrification lasts 0.1 s and then restores the normal frame and the unhalved agent
		// speed.
		if (this._electrified && this.Alive)
		{
			this._elecTimer += Time.deltaTime;
			if (this._elecTimer >= 0.1f)
			{
				if (this.CreatureMeshAnimator)
				{
					this.CreatureMeshAnimator.ClearOverrideFrame();
				}
				this._elecTimer = 0f;
				this._electrified = false;
				if (this.agent)
				{
					this.agent.speed = this.MovementSpeed;
				}
			}
		}
		if (this._burning && this.Alive)
		{
			// Burning deals 3 damage every 0.25 s and ends after 1.5 s, which is about 6 ticks or
			// 18 damage. Re-igniting resets only the tick timer, not the 1.5 s timer.
			this._burningHurtTimer += Time.deltaTime;
			if (this._burningHurtTimer >= 0.25f)
			{
				this._burningHurtTimer = 0f;
				this.Damage(3, base.transform.position, ElementalEffect.burn, showEffects: true);
			}
			this._burningTimer += Time.deltaTime;
			if (this._burningTimer >= 1.5f)
			{
				this._burningTimer = 0f;
				this.SetBurning(@set: false);
			}
		}
		// Invisibility makes a creature forget the player only while it is at full health and
		// cannot see invisible targets.
		if (this.Alarmed && this.FullHealth && Level.Player1.consumableInterface.Invisible && !this.info.canSeeInvisible)
		{
			this.SetAlarmed(value: false);
		}
		// Hides the mesh 22 or more grid cells away from the active vehicle, or from player 1 when
		// no vehicle is active.
		if (this.mainMeshRenderer)
		{
			if (Level.VehicleController.gameObject.activeSelf)
			{
				this.mainMeshRenderer.enabled = this.DistanceToRoundPos(Level.VehicleController) < 22;
			}
			else
			{
				this.mainMeshRenderer.enabled = this.DistanceToRoundPos(Level.Player1) < 22;
			}
		}
		// Applies dynamic save data one frame after spawn, then drops it so it is applied only
		// once.
		if (this.dynamicLoadValues != null)
		{
			this.LoadObject_Dynamic(ref this.dynamicLoadValues);
			this.dynamicLoadValues = null;
		}
		// Updated after culling, so the culling above uses the previous frame's cell.
		this.rPos.x = Mathf.RoundToInt(this.LocalTransform.position.x) + 64;
		this.rPos.y = Mathf.RoundToInt(this.LocalTransform.position.z) + 64;
		this.lastLayer = Mathf.RoundToInt(this.LocalTransform.position.y) + 3;
		if (this.Frozen && this.frozenTimer > 0f)
		{
			float previousFrozenTimer = this.frozenTimer;
			this.frozenTimer -= Time.deltaTime;
			// The crack sound and 2 shards play once, as the remaining freeze time crosses 3 s; at
			// 0 the ice breaks with 3 shards and the creature thaws.
			if (previousFrozenTimer > 3f && this.frozenTimer < 3f)
			{
				SoundPlayer.PlaySoundOnPosition(Game.Sounds.iceCrack, this.LocalTransform.position, 0.7f, Random.Range(0.9f, 1.1f));
				for (int i = 0; i < 2; i++)
				{
					ObjectsPool.Spawn_ParticleSmall(Game.Defines.particlesBank.glass, this.LocalTransform.position + 0.3f * Vector3.up);
				}
			}
			if (this.frozenTimer <= 0f)
			{
				SoundPlayer.PlaySoundOnPosition(Game.Sounds.iceBreak, this.LocalTransform.position, 1f, Random.Range(0.9f, 1.1f));
				for (int j = 0; j < 3; j++)
				{
					ObjectsPool.Spawn_ParticleSmall(Game.Defines.particlesBank.glass, this.LocalTransform.position + 0.3f * Vector3.up);
				}
				this.SetFrozen(@set: false);
			}
		}
		this.OnLateUpdate();
	}

	/// <summary>
	/// Writes only when the shade changed, tinting the material white times the shade with alpha
	/// forced to 1.
	/// </summary>
	protected void UpdateShading()
	{
		if (!(this.groundShadeValue == this.lastShade))
		{
			this.lastShade = this.groundShadeValue;
			if (this.mainMeshRenderer)
			{
				Color color = Color.white * this.groundShadeValue;
				color.a = 1f;
				this.mainMeshRenderer.material.color = color;
			}
		}
	}

	/// <summary>
	/// The range is fixed at amount..amount, and gore settings may scale it. Frozen creatures emit
	/// glass even when gore is off, but only if hurt particles are defined.
	/// </summary>
	protected void SpawnFx_GeneralDamageParticles(Vector3 offset, int amount)
	{
		if (this.Frozen || GameSettings.GoreAmount != 0)
		{
			if (this.info.fxHurtParticles != null)
			{
				RangeInt amountRange = new RangeInt(amount, amount);
				int particleCount = (this.Frozen ? amountRange.Random : GameUtil.Gore_GetAmount(ref amountRange));
				for (int i = 0; i < particleCount; i++)
				{
					if (this.Frozen)
					{
						ObjectsPool.Spawn_ParticleSmall(Game.Defines.particlesBank.glass, this.LocalTransform.position + offset);
					}
					else
					{
						ObjectsPool.Spawn_ParticleSmall(this.info.fxHurtParticles.Particle, this.LocalTransform.position + offset);
					}
				}
			}
		}
	}

	/// <summary>
	/// A roll against chanceForParticle gates the burst; frozen creatures swap in glass but still
	/// need fxHurtParticles. Decals are skipped while frozen and rolled against the current health
	/// percent.
	/// </summary>
	protected void SpawnFx_Damaged(Vector3 direction, Vector3 offset = default, float chanceForParticle = 1f)
	{
		if (GameSettings.GoreAmount != 0 || this.Frozen)
		{
			ParticleInfo particleInfo = (this.Frozen ? Game.Defines.particlesBank.glass : (this.info.fxHurtParticles != null ? this.info.fxHurtParticles.Particle : null));
			if (Random.value <= chanceForParticle && this.info.fxHurtParticles != null && particleInfo != null)
			{
				int particleCount = (this.Frozen ? this.info.fxHurtParticles.amount.Random : GameUtil.Gore_GetAmount(ref this.info.fxHurtParticles.amount));
				for (int i = 0; i < particleCount; i++)
				{
					ObjectsPool.Spawn_ParticleSmall(particleInfo, this.LocalTransform.position + Vector3.up * this.info.fxParticlesSpawnOffset.Random);
				}
			}
			if (!this.Frozen && this.info.decalType != DecalType.none && GameUtil.Gore_SpawnDecal_Roll(this.GetHealthPercent()))
			{
				DecalManager.SpawnDecal(this.info.decalType, 2f, this.LocalTransform.position + Vector3.up * this.info.fxDecalSpawnOffset.Random, direction);
			}
		}
	}

	/// <summary>
	/// Plays only for frozen creatures: the ice-break sound and 4 glass particles.
	/// </summary>
	protected void SpawnFx_Killed(Vector3 offset = default)
	{
		if (this.Frozen)
		{
			SoundPlayer.PlaySoundOnPosition(Game.Sounds.iceBreak, this.LocalTransform.position);
			for (int i = 0; i < 4; i++)
			{
				ObjectsPool.Spawn_ParticleSmall(Game.Defines.particlesBank.glass, this.LocalTransform.position + Vector3.up * this.info.fxParticlesSpawnOffset.Random);
			}
		}
	}

	/// <summary>
	/// Does nothing with gore off. A spill spawns only off water, after its own roll.
	/// </summary>
	protected void SpawnFx_OnDeathAnimation(Vector3 offset = default)
	{
		if (GameSettings.GoreAmount == 0)
		{
			return;
		}
		if (this.CanSpawnSpillFx && GameUtil.Gore_SpawnSpill_Roll())
		{
			Object.Instantiate(this.info.fxSpill, this.LocalTransform.position, Quaternion.identity);
		}
		if (this.info.fxDeathAnimationParticles != null && this.info.fxDeathAnimationParticles.Particle != null)
		{
			int particleCount = GameUtil.Gore_GetAmount(ref this.info.fxDeathAnimationParticles.amount);
			for (int i = 0; i < particleCount; i++)
			{
				ObjectsPool.Spawn_ParticleSmall(this.info.fxDeathAnimationParticles.Particle, this.LocalTransform.position + Vector3.up * 0.1f);
			}
		}
	}

	/// <summary>
	/// The result is appended right after the frozen field with no separator added here; LoadObject
	/// passes index 5 to LoadObject_AdditionalInfo.
	/// </summary>
	protected virtual string SaveObject_AdditionalInfo()
	{
		return "";
	}

	protected virtual void LoadObject_AdditionalInfo(ref string[] val, int idx)
	{
	}

	private bool loaded;

	protected bool Loaded => this.loaded;

	/// <summary>
	/// Produces UID=health=alarm=position=frozen, where frozen is "0" or "1*" followed by the
	/// remaining freeze time in hundredths: 3.5 s gives "1*350".
	/// </summary>
	public string SaveObject()
	{
		string saveLine = this.UID + "=" + this.data.currentHealth + "=" + (this.alarmed ? "1" : "0") + "=" + SaveGame.Vector3ToString(this.LocalTransform.position);
		saveLine = ((!this.Frozen) ? (saveLine + "=0") : (saveLine + "=1*" + (int)(this.frozenTimer * 100f)));
		return saveLine + this.SaveObject_AdditionalInfo();
	}

	/// <summary>
	/// The agent is disabled during the teleport and enabled again afterwards, so it does not carry
	/// over its old NavMesh position.
	/// </summary>
	public void MoveCreature(Vector3 position)
	{
		if (this.agent)
		{
			this.agent.enabled = false;
		}
		this.LocalTransform.position = position;
		if (this.agent && this.IsOnGroundLayer)
		{
			this.agent.enabled = true;
		}
	}

	/// <summary>
	/// Setting loaded first means a later Start keeps the saved health. A saved dead creature is
	/// counted as killed, loses its colliders and has its agent stopped and disabled. A living
	/// frozen one is frozen silently, and the 6 s timer is then replaced by the saved value
	/// ("1*350" gives 3.5 s).
	/// </summary>
	public void LoadObject(ref string[] val)
	{
		this.loaded = true;
		this.uid = val[0];
		this.data.currentHealth = int.Parse(val[1]);
		this.alarmed = val[2] == "1";
		this.MoveCreature(SaveGame.StringToVector3(val[3]));
		this.LoadObject_AdditionalInfo(ref val, 5);
		if (!this.Alive)
		{
			if (!this.temporary && !this.FakeDeath)
			{
				Level.AddEnemyKilled(this);
			}
			if (this.creatureCollider)
			{
				this.creatureCollider.enabled = false;
			}
			if (this.creatureSolidCollider)
			{
				this.creatureSolidCollider.enabled = false;
			}
			if (this.agent)
			{
				this.Agent_Stop();
			}
			if (this.agent)
			{
				this.agent.enabled = false;
			}
		}
		else if (val[4][0] == '1')
		{
			string[] frozenParts = val[4].Split("*");
			this.SetFrozen(@set: true, playFx: false);
			this.frozenTimer = (float)int.Parse(frozenParts[1]) / 100f;
		}
	}

	public Saveable GetSaveable()
	{
		return this.saveable;
	}

	/// <summary>
	/// Prefixes the enemy dynamic type number and the CreatureInfo uid to the normal save line.
	/// </summary>
	public string SaveObject_Dynamic()
	{
		return ((int)SaveGame.DynamicType.enemy).ToString() + "=" + this.info.uid + "=" + this.SaveObject();
	}

	/// <summary>
	/// Registration comes before loading.
	/// </summary>
	public void LoadObject_Dynamic(ref string[] val)
	{
		SaveGame.RegisterDynamicSaveable(this);
		this.LoadObject(ref val);
	}

	/// <summary>
	/// Copies the fields and defers the load to LateUpdate. It also marks the creature as loaded
	/// and portal-spawned at once, so Start will not reset its health.
	/// </summary>
	public void SetDynamicLoadString(string[] values)
	{
		this.dynamicLoadValues = new string[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			this.dynamicLoadValues[i] = values[i];
		}
		this.loaded = true;
		this.portalSpawned = true;
	}

	/// <summary>
	/// Returns without change when there is no agent or path; strength sets both ranges passed to
	/// GameUtil.RandomPositionInRange for each corner.
	/// </summary>
	protected void RandomizePath(float strength = 0.2f)
	{
		if (this.agent == null || this.agent.path == null)
		{
			return;
		}
		for (int i = 0; i < this.agent.path.corners.Length; i++)
		{
			this.agent.path.corners[i] += GameUtil.RandomPositionInRange(this.agent.path.corners[i], strength, strength);
		}
	}

	internal virtual void ForceRise()
	{
	}

	internal void SetRiseByTrigger()
	{
		this.riseByTriggerOnly = true;
	}

	/// <summary>
	/// Each guard returns early: setting isStopped on an agent that is disabled or off the NavMesh
	/// makes Unity log an error.
	/// </summary>
	protected void Agent_Resume()
	{
		if (this.agent == null)
		{
			return;
		}
		if (!this.agent.enabled)
		{
			return;
		}
		if (!this.agent.isOnNavMesh)
		{
			return;
		}
		if (!this.agent.isStopped)
		{
			return;
		}
		this.agent.isStopped = false;
	}

	protected void Agent_Stop()
	{
		if (this.agent == null)
		{
			return;
		}
		if (!this.agent.enabled)
		{
			return;
		}
		if (!this.agent.isOnNavMesh)
		{
			return;
		}
		if (this.agent.isStopped)
		{
			return;
		}
		this.agent.isStopped = true;
	}

	/// <summary>
	/// Reuses one cached NavMeshPath from the transform's position. By default partial paths are
	/// rejected; pass onlyFullPath false to accept them. The agent must exist.
	/// </summary>
	protected bool Agent_SetDestination(Vector3 location, bool onlyFullPath = true)
	{
		if (!this.agent.isOnNavMesh)
		{
			return false;
		}
		if (this.path == null)
		{
			this.path = new NavMeshPath();
		}
		if (NavMesh.CalculatePath(base.transform.position, location, this.agent.areaMask, this.path) && (!onlyFullPath || this.path.status == NavMeshPathStatus.PathComplete))
		{
			this.agent.SetPath(this.path);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Samples area mask 1 within the given distance. If sampling misses, the raw random point is
	/// used. Resume and path randomising happen only when a path was set.
	/// </summary>
	protected bool Agent_MoveToRandomDestinationAroundOrigin(Vector3 origin, float distance = 4f)
	{
		Vector3 sourcePosition = GameUtil.RandomPositionInRange(origin, distance, distance);
		NavMesh.SamplePosition(sourcePosition, out var hit, distance, 1);
		if (hit.hit)
		{
			sourcePosition = hit.position;
		}
		bool result = this.Agent_SetDestination(sourcePosition);
		if (result)
		{
			this.Agent_Resume();
			this.RandomizePath();
		}
		return result;
	}

	protected bool Agent_MoveToRandomDestination(float distance = 4f)
	{
		return this.Agent_MoveToRandomDestinationAroundOrigin(this.LocalTransform.position, distance);
	}

	/// <summary>
	/// Aims 3 units along TargetDirection, snapped to the NavMesh within 4 units, and then resumes
	/// and randomises the path whether or not it was set.
	/// </summary>
	protected void Agent_MoveAwayFromTarget()
	{
		Vector3 sourcePosition = this.LocalTransform.position + this.TargetDirection * 3f;
		NavMesh.SamplePosition(sourcePosition, out var hit, 4f, 1);
		if (hit.hit)
		{
			sourcePosition = hit.position;
		}
		this.Agent_SetDestination(sourcePosition);
		this.Agent_Resume();
		this.RandomizePath();
	}

	/// <summary>
	/// Without a target this falls back to wandering within 4 units.
	/// </summary>
	protected void Agent_MoveToTarget()
	{
		if (this.targetCreature == null)
		{
			this.Agent_MoveToRandomDestination();
			return;
		}
		this.Agent_SetDestination(this.targetCreature.lTransform.position);
		this.Agent_Resume();
		this.RandomizePath();
	}

	protected virtual void OnFrozen(bool set)
	{
	}

	protected virtual bool CanFreeze => true;

	/// <summary>
	/// Does nothing when info or the subclass forbids freezing. Freezing registers the creature
	/// with Level for 6 seconds; thawing unregisters it and resets frost so buildup starts over.
	/// </summary>
	public void SetFrozen(bool set, bool playFx = true)
	{
		if (this.info.canBeFrozen && this.CanFreeze)
		{
			this._frozen = set;
			this.OnFrozen(set);
			if (set)
			{
				if (playFx)
				{
					SoundPlayer.PlaySoundOnPosition(Game.Sounds.iceForm, this.LocalTransform.position);
				}
				Level.AddFrozenCreature(this);
				this.frozenTimer = 6f;
			}
			else
			{
				Level.RemoveFrozenCreature(this);
				this.data.currentFrost = 0f;
			}
		}
	}

	protected virtual void OnBurning(bool set)
	{
	}

	/// <summary>
	/// Ignores ignition of a dead creature. The pooled fire effect is created once and parented to
	/// the animator, the visual root or the creature, in that order of preference. Putting the fire
	/// out returns it to the pool and clears the shader flag.
	/// </summary>
	public void SetBurning(bool set, bool playFx = true)
	{
		if (set && !this.Alive)
		{
			return;
		}
		this._burning = set;
		if (!set)
		{
			if (this.fxFire)
			{
				ObjectsPool.ReturnPooledObject(Game.Defines.prefabFireFx, this.fxFire);
			}
			this.fxFire = null;
			if (this.mainMeshRenderer)
			{
				this.mainMeshRenderer.material.SetInt("_Burning", 0);
			}
		}
		else
		{
			if (this.fxFire == null)
			{
				this.fxFire = ObjectsPool.GetPooledObject(Game.Defines.prefabFireFx);
				this.fxFire.transform.position = base.transform.position + Vector3.up * 0.25f;
				this.fxFire.transform.parent = this.CreatureMeshAnimator ? this.CreatureMeshAnimator.transform : (this.visualRoot ? this.visualRoot : base.transform);
				if (playFx)
				{
					SoundPlayer.PlaySoundOnPosition(Game.Sounds.fireIgnite, base.transform.position, 1f, Random.Range(0.8f, 1.1f), 5f);
				}
			}
			if (this.mainMeshRenderer)
			{
				this.mainMeshRenderer.material.SetInt("_Burning", 1);
			}
			this._burningHurtTimer = 0f;
		}
	}

	private float _elecTimer;

	private float _burningHurtTimer;

	private float _burningTimer;

	/// <summary>
	/// Sums buff speeds: buffs of 0.2 and -0.1 give 0.1, which MovementSpeed adds to 1.
	/// </summary>
	private float GetBuffFactor_Speed()
	{
		float speedFactor = 0f;
		foreach (Buff buff in this.buffs)
		{
			speedFactor += buff.data.Speed;
		}
		return speedFactor;
	}

	private int GetBuffValue_Damage()
	{
		if (this.buffs.Count == 0)
		{
			return 0;
		}
		int damageBonus = 0;
		foreach (Buff buff in this.buffs)
		{
			damageBonus += buff.data.Damage;
		}
		return damageBonus;
	}

	private List<Buff> buffs = new List<Buff>();


	/// <summary>
	/// A second application of the same BuffData only refreshes its owner and duration, so buffs
	/// never stack. A new buff tints the mesh, attaches pooled particles and pushes the new speed
	/// to the agent.
	/// </summary>
	public void ApplyBuff(BuffData buffData, float duration, GameObject owner)
	{
		Buff buff = this.buffs.Find((Buff x) => x.data == buffData);
		if (buff != null)
		{
			buff.buffOwner = owner;
			buff.timer = duration;
			return;
		}
		buff = new Buff(buffData, duration, owner);
		this.buffs.Add(buff);
		if (buffData.UsingColor)
		{
			this.SetMaterialColor(buffData.MeshColor);
		}
		if (buffData.ParticlesPrefab)
		{
			GameObject pooledObject = ObjectsPool.GetPooledObject(buffData.ParticlesPrefab, this.LocalTransform.position);
			pooledObject.transform.parent = base.transform;
			buff.particlesInstance = pooledObject;
		}
		this.RefreshStats();
	}

	/// <summary>
	/// Returns the particles to the pool, resets the tint to white and refreshes the agent speed;
	/// unknown buffs only trigger the refresh.
	/// </summary>
	public void RemoveBuff(BuffData buff)
	{
		Buff activeBuff = this.buffs.Find((Buff x) => x.data == buff);
		if (activeBuff != null)
		{
			if (activeBuff.particlesInstance)
			{
				ObjectsPool.ReturnPooledObject(buff.ParticlesPrefab, activeBuff.particlesInstance);
			}
			this.buffs.Remove(activeBuff);
			this.ClearMaterialColor();
		}
		this.RefreshStats();
	}

	public bool HasOwnersBuff(BuffData buff, GameObject owner)
	{
		return this.buffs.Find((Buff x) => x.buffOwner == owner && x.data == buff) != null;
	}

	private void RefreshStats()
	{
		if (this.agent)
		{
			this.agent.speed = this.MovementSpeed;
		}
	}

	/// <summary>
	/// Uses a lazily created MaterialPropertyBlock, so tinting does not touch the shared material.
	/// </summary>
	public void SetMaterialColor(Color color)
	{
		if (!(this.mainMeshRenderer == null))
		{
			if (this.materialPropertyColor == null)
			{
				this.materialPropertyColor = new MaterialPropertyBlock();
			}
			this.materialPropertyColor.SetColor("_Color", color);
			this.mainMeshRenderer.SetPropertyBlock(this.materialPropertyColor);
		}
	}

	/// <summary>
	/// Does nothing when no tint was ever set.
	/// </summary>
	public void ClearMaterialColor()
	{
		if (!(this.mainMeshRenderer == null) && this.materialPropertyColor != null)
		{
			this.materialPropertyColor.SetColor("_Color", Color.white);
			this.mainMeshRenderer.SetPropertyBlock(this.materialPropertyColor);
		}
	}

	/// <summary>
	/// Each entry draws its amount, then rolls separately. Particles spawn in a 0.3 box around a
	/// point 0.5 units plus offset.y above the creature.
	/// </summary>
	protected void SpawnBrutalDeathParticles(Vector3 offset)
	{
		if (!(this.info == null) && this.info.brutalKillParticles != null)
		{
			ParticleSpawnInfo[] brutalKillParticles = this.info.brutalKillParticles;
			foreach (ParticleSpawnInfo particleSpawnInfo in brutalKillParticles)
			{
				int amount = particleSpawnInfo.amount.Random;
				if (particleSpawnInfo.Particle && particleSpawnInfo.Roll)
				{
					GameUtil.SpawnParticles(particleSpawnInfo.Particle, amount, GameUtil.RandomPositionInRange(this.lTransform.position + Vector3.up * (0.5f + offset.y), 0.3f, 0.3f, 0.3f), Vector3.zero);
				}
			}
		}
	}

	public virtual void SetLoadParameter(int parameter)
	{
	}

	public virtual void Command_MoveToPosition(Vector3 position)
	{
	}

	/// <summary>
	/// LateUpdate fades the flash back to zero from here.
	/// </summary>
	public void PlayHitFx()
	{
		this._hitValue = 1f;
	}
}

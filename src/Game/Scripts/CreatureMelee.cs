/*
 * Drives a melee creature through a per-frame state machine. Update runs the handler for the
 * current State, and SetState is the one place that sets up the agent, animation and colliders for
 * each state. A creature can start hidden and appear after OnTriggered or ForceRise: StartSpawning
 * starts an optional delay, Spawn shows the mesh, and the public OnSpawned callback turns on
 * movement and collisions. Chargers lunge in a straight line on a cooldown, and public callbacks
 * (OnAttack, OnAttackEnd, OnDeathAnimationEnd) apply hits and move to the next state. Save and
 * load write the state and, for active alarmed creatures, timers scaled by 100.
 */
using UnityEngine;
using UnityEngine.Events;

public class CreatureMelee : Creature {
  [SerializeField]
  private MeshAtlasAnimation meshAnimator;

  [SerializeField]
  private Transform meshTransform;

  [SerializeField]
  private Transform triggerNode;

  [SerializeField]
  private float spawnDelay;

  [SerializeField]
  private bool startHidden;

  [SerializeField]
  private AudioClip soundAppear;

  [SerializeField]
  private AudioClip soundCharge;

  [SerializeField]
  private Transform startPosition;

  [SerializeField]
  private bool charger;

  [SerializeField]
  private float hitRangeOffset = 0.1f;

  [SerializeField]
  private float chargeCooldown = 10f;

  [SerializeField]
  private float chargeDistance = 1f;

  [Header("Animations")]
  [SerializeField]
  private string spawnAnimation;

  [SerializeField]
  private string idleAnimation;

  [SerializeField]
  private string walkAnimation;

  [SerializeField]
  private string attackAnimation;

  [SerializeField]
  private string hurtAnimation;

  [SerializeField]
  private string dieAnimation;

  [SerializeField]
  private string brutalAnimation = "";

  /// <summary>
  /// Holds the spawn-delay countdown while hidden and the stun countdown while stunned.
  /// </summary>
  private float spawnTimer;

  /// <summary>
  /// In walk it triggers a path refresh every half second; in move it paces CheckForPlayer.
  /// </summary>
  private float followTimer;

  /// <summary>
  /// Only counts down in UpdateWalk for chargers; a charge is considered once it reaches zero or
  /// below.
  /// </summary>
  private float chargeTimer;

  private Vector3 targetLocation;

  private Vector3 startLocation;

  /// <summary>
  /// Progress of a charge from 0 to 1. It grows by 2.5 per second, so a full charge lasts 0.4 s.
  /// </summary>
  private float actionPath;

  private State state = State.none;

  /// <summary>
  /// Limits player detection rays and decides whether a thawed creature resumes walking.
  /// </summary>
  private float seekRange = 20f;

  /// <summary>
  /// The integer values are written into save strings, so renumbering them changes how saved games
  /// load.
  /// </summary>
  private enum State {
    none = -1,
    hidden = 0,
    idle = 1,
    walk = 2,
    attack = 3,
    hurt = 4,
    dead = 5,
    charge = 6,
    move = 7,
    stunned = 8
  }

  protected override MeshAtlasAnimation CreatureMeshAnimator { get { return meshAnimator; } }

  protected override void OnStart() {
    // A creature restored from a save keeps its loaded state instead of picking a starting one.
    if (Loaded) {
      return;
    }
    if (state == State.none) {
      if (startHidden) {
        SetState(State.hidden);
      } else {
        SetState(State.idle);
      }
      // Staggers the first charge, for example a random 0 to 5 s when chargeCooldown is 10.
      chargeTimer = Random.Range(0f, chargeCooldown * 0.5f);
    }
  }

  private void UpdateWalk() {
    followTimer += Time.deltaTime;
    if (followTimer > 0.5f) {
      followTimer = 0f;
      if (targetCreature == null) {
        SetState(State.idle);
        return;
      }
      if (!Agent_SetDestination(targetCreature.transform.position)) {
        SetState(State.idle);
        return;
      } else {
        // Runs only after the agent accepted the new destination.
        RandomizePath();
      }
    }
    if (charger && chargeTimer > 0f) {
      chargeTimer -= Time.deltaTime;
    }
    float range = RangeToTarget();
    if (range <= info.attackRangeMelee) {
      SetState(State.attack);
      return;
    }
    // Charges only inside a distance band. With attackRangeMelee 1 and chargeDistance 1, range
    // must be above 1.3 and below 2. Each qualifying frame has a 20% chance of rerolling the timer
    // instead.
    if (chargeTimer <= 0f) {
      if (range > info.attackRangeMelee + chargeDistance * 0.3f) {
        if (Random.value < 0.2f) {
          chargeTimer = Random.Range(0f, chargeCooldown * 0.5f);
          return;
        }
        if (range < info.attackRangeMelee + chargeDistance) {
          SetState(State.charge);
        }
      }
    }
  }

  private void UpdateMove() {
    // Reaching the destination ends the move.
    if (agent.remainingDistance < 0.1f) {
      SetState(State.idle);
    }
    followTimer += Time.deltaTime;
    if (followTimer > 0.5f) {
      // Because the timer is clamped rather than reset, CheckForPlayer runs every frame after the
      // first half second.
      followTimer = 0.5f;
      CheckForPlayer();
    }
  }

  protected override void OnDeAlarmed() {
    if (Alive) {
      SetState(State.idle);
    }
  }

  private void Update() {
    if (CinematicHud.IsOn) {
      return;
    }
    if (Frozen) {
      return;
    }
    if (shadow) {
      shadow.eulerAngles = Vector3.zero;
    }
    // While the stun countdown is positive the early return skips every other update, including
    // ground and shading.
    if (state == State.stunned) {
      spawnTimer -= Time.deltaTime;
      if (spawnTimer <= 0f) {
        stunFx.gameObject.SetActive(false);
        SetState(State.idle);
      } else {
        return;
      }
    }
    // The countdown only runs once StartSpawning has set a positive delay.
    if (state == State.hidden && spawnTimer > 0f) {
      spawnTimer -= Time.deltaTime;
      if (spawnTimer < 0f) {
        Spawn();
      }
    }
    if (state == State.charge) {
      UpdateCharge();
    }
    if (state == State.walk) {
      UpdateWalk();
    }
    if (state == State.move) {
      UpdateMove();
    }
    // Idle creatures look for the player only when they have no target.
    if ((state == State.idle) && targetCreature == null) {
      CheckForPlayer();
    }
    CheckGroundType();
    UpdateShading();
  }

  private void UpdateCharge() {
    actionPath += Time.deltaTime * 2.5f;
    // The lerp factor is clamped so the last frame lands exactly on targetLocation.
    transform.position = Vector3.Lerp(startLocation, targetLocation, Mathf.Min(1f, actionPath));
    if (actionPath >= 1f) {
      // The cooldown restarts when the charge completes. The creature then attacks if the target
      // is in melee range, otherwise it walks.
      chargeTimer = chargeCooldown;
      if (TargetInRange(info.attackRangeMelee)) {
        SetState(State.attack);
        return;
      }
      SetState(State.walk);
      return;
    } else {
      // Reaching the target mid-charge deals RangedDamage once. It also switches to attack, so
      // UpdateCharge stops running.
      if (TargetInRange(info.attackRangeMelee)) {
        targetLocation = transform.position;
        targetCreature.Damage(RangedDamage, transform.position, ElementalEffect.none, true, null, this);
        SetState(State.attack);
      }
    }
  }

  protected override void OnBrutallyKilled() {
    meshAnimator.PlayAnimation(brutalAnimation, null);
    if (CanSpawnSpillFx) {
      StartCoroutine(SpawnDieGroundFxWithDelay(0.35f));
    }
    if (shadow) {
      shadow.gameObject.SetActive(false);
    }
  }

  private System.Collections.IEnumerator SpawnDieGroundFxWithDelay(float delay) {
    yield return new WaitForSeconds(delay);
    // Gore settings and CanSpawnSpillFx are checked again after the delay.
    if (GameSettings.GoreAmount > 0 && CanSpawnSpillFx && GameUtil.Gore_SpawnSpill_Roll()) {
      Instantiate(info.fxSpill, transform.position, Quaternion.identity);
    }
  }

  private void Spawn() {
    SoundPlayer.PlaySound(soundAppear, 1f);
    meshTransform.gameObject.SetActive(true);
    meshAnimator.PlayAnimation("spawn", null);
  }

  /// <summary>
  /// Assigns the state, then runs the setup for it. The dead and none states only store the value,
  /// so callers such as OnKilled play their own animations.
  /// </summary>
  private void SetState(State newState) {
    state = newState;
    State currentState = state;
    if (currentState == State.hidden) {
      // Hidden creatures have no agent, colliders, shadow or mesh, but triggerNode is switched on.
      agent.enabled = false;
      if (creatureCollider) {
        creatureCollider.enabled = false;
      }
      if (creatureSolidCollider) {
        creatureSolidCollider.enabled = false;
      }
      if (triggerNode) {
        triggerNode.gameObject.SetActive(true);
      }
      shadow.gameObject.SetActive(false);
      meshAnimator.gameObject.SetActive(false);
      return;
    }
    if (currentState == State.walk) {
      agent.enabled = true;
      Agent_Resume();
      // Walking always heads for player 0 first, whatever targetCreature holds.
      Agent_SetDestination(Level.GetPlayer(0).transform.position);
      meshAnimator.PlayAnimation("walk", null);
      return;
    }
    if (currentState == State.attack) {
      Agent_Stop();
      meshAnimator.PlayAnimation("attack", null);
      return;
    }
    if (currentState == State.hurt) {
      Agent_Stop();
      meshAnimator.PlayAnimation(hurtAnimation, delegate () {
        OnHurtEnd();
      });
      return;
    }
    if (currentState == State.idle) {
      // Clearing the target lets Update resume CheckForPlayer.
      targetCreature = null;
      Agent_Stop();
      meshAnimator.PlayAnimation("idle", null);
      return;
    }
    if (currentState == State.charge) {
      SoundPlayer.PlaySound(audioSource, soundCharge, 1f, Random.Range(0.9f, 1.1f));
      agent.enabled = false;
      meshAnimator.PlayAnimation("charge", null);
      if (targetCreature) {
        targetLocation = targetCreature.transform.position;
      } else {
        targetLocation = transform.forward * 1f;
      }
      startLocation = transform.position;
      actionPath = 0f;
      chargeTimer = chargeCooldown;
      return;
    }
    if (currentState == State.move) {
      Agent_Resume();
      meshAnimator.PlayAnimation(walkAnimation, null);
      // Setting the timer to 0.5 makes UpdateMove check for the player on its next frame.
      followTimer = 0.5f;
      return;
    }
    if (currentState != State.stunned) {
      return;
    }
    // A stun lasts 3 seconds, counted down in Update.
    spawnTimer = 3f;
    Agent_Stop();
    meshAnimator.PlayAnimation("stun", null);
  }

  private void OnHurtEnd() {
    // Runs as the completion callback of the hurt animation.
    if (TargetInRange(info.attackRangeMelee)) {
      SetState(State.attack);
      return;
    }
    SetState(State.walk);
  }

  public void OnAttack() {
    // hitRangeOffset lets a swing land slightly beyond the range that started the attack.
    if (TargetInRange(info.attackRangeMelee + hitRangeOffset)) {
      targetCreature.Damage(MeleeDamage, transform.position, ElementalEffect.none, true, null, this);
    }
  }

  protected override bool CanBeStunned { get { return !Frozen && Alive && state != State.hidden; } }

  private bool Stunned { get { return state == State.stunned; } }

  protected override void OnStun() {
    SetState(State.stunned);
  }

  protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker) {
    // Hurt chance is 10% while attacking and 30% otherwise. Damage effects spawn whether or not
    // the creature flinches.
    float hurtChance = ((state == State.attack) ? 0.1f : 0.3f);
    if (!Frozen && !Stunned && state != State.charge && Random.Range(0f, 1f) < hurtChance && hurtAnimation != "") {
      SoundPlayer.PlaySound(audioSource, ref hurtSounds, 1f, Random.Range(0.9f, 1.1f));
      SetState(State.hurt);
    }
    SpawnFx_Damaged(direction, Vector3.zero);
  }

  public void OnAttackEnd() {
    SetState(State.walk);
  }

  private void StartSpawning() {
    // Only a hidden creature can start spawning. The call hides the trigger, targets player 0,
    // staggers the first charge and marks the creature for saving.
    if (state != State.hidden) {
      return;
    }
    if (spawnDelay > 0f) {
      spawnTimer = spawnDelay;
    } else {
      Spawn();
    }
    triggerNode.gameObject.SetActive(false);
    targetCreature = Level.GetPlayer(0);
    chargeTimer = Random.Range(0f, chargeCooldown * 0.5f);
    SaveGame.FlagSaveable(this);
  }

  internal override void ForceRise() {
    if (state == State.hidden) {
      StartSpawning();
    }
  }

  public void OnTriggered() {
    // riseByTriggerOnly blocks this path, while ForceRise does not check it.
    if (!riseByTriggerOnly && state == State.hidden) {
      StartSpawning();
    }
  }

  public void OnSpawned() {
    agent.enabled = true;
    SetState(State.walk);
    // Restores the colliders and shadow that the hidden state turned off.
    creatureCollider.enabled = true;
    creatureSolidCollider.enabled = true;
    shadow.gameObject.SetActive(true);
  }

  protected override void OnKilled() {
    if (!Alive) {
      PushManager.Push(transform, 0.4f, 2.5f, lastDamageDirection, 0.3f);
    }
    creatureSolidCollider.enabled = false;
    SoundPlayer.PlaySound(audioSource, soundDie);
    // The dead state only stores the value; the death animation is played explicitly below.
    SetState(State.dead);
    if (meshAnimator) {
      meshAnimator.transform.localPosition = Vector3.zero;
    }
    SpawnFx_Killed(Vector3.zero);
    meshAnimator.PlayAnimation(dieAnimation, null);
    creatureCollider.enabled = false;
    if (stunFx) {
      stunFx.gameObject.SetActive(false);
    }
  }

  public void OnDeathAnimationEnd() {
    SoundPlayer.PlaySound(audioSource, Game.Sounds.creatureHitGround);
    SpawnFx_OnDeathAnimation(Vector3.zero);
    if (shadow) {
      shadow.gameObject.SetActive(false);
    }
  }

  private void CheckForPlayer() {
    // An invisible player is ignored unless the creature is already alarmed.
    if (!Alarmed && Level.GetPlayer(0).IsInvisible()) {
      return;
    }
    Vector3 dir = Level.GetPlayer(0).transform.position - transform.position;
    if (dir.magnitude > seekRange) {
      return;
    }
    RaycastHit hit;
    // Two rays are cast along the same line. The player counts as seen when the player ray hits
    // and no solid hit lies nearer than it.
    Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out hit, seekRange, (int)Game.Defines.layers.player);
    RaycastHit hit2;
    Physics.Raycast(transform.position + Vector3.up * 0.5f, dir.normalized, out hit2, seekRange, (int)Game.Defines.layers.solidCollision);
    if (hit2.collider == null || hit2.distance > hit.distance) {
      if (hit.collider) {
        if (!Alarmed) {
          SoundPlayer.PlaySound(audioSource, soundAppear);
          SetAlarmed(true);
        }
        targetCreature = Level.GetPlayer(0);
        SetState(State.walk);
      }
    }
  }

  protected override string SaveObject_AdditionalInfo() {
    // The format is "=state". Active, alarmed creatures add follow, charge and path values times
    // 100, truncated, then the two positions joined with "*" and the animator string. For example,
    // a chargeTimer of 3.456 saves as 345 and loads as 3.45.
    string str = "=" + ((int)state).ToString();
    if (state != State.dead && state != State.hidden && Alarmed) {
      str = ((str + "=" + ((int)(followTimer * 100f)).ToString()) + "=" + ((int)(chargeTimer * 100f)).ToString()) + "=" + ((int)(actionPath * 100f)).ToString() + "=" + SaveGame.Vector3ToString(startLocation, "*") + "=" + SaveGame.Vector3ToString(targetLocation, "*");
      str = str + "=" + meshAnimator.SaveString;
    }
    return str;
  }

  protected override void LoadObject_AdditionalInfo(ref string[] val, int idx) {
    if (meshAnimator) {
      meshAnimator.Stop();
    }
    // The fields are read in the order they are written, under the same state and Alarmed
    // condition.
    SetState((State)int.Parse(val[idx]));
    if (state != State.dead && state != State.hidden && Alarmed) {
      followTimer = int.Parse(val[idx + 1]) / 100f;
      chargeTimer = int.Parse(val[idx + 2]) / 100f;
      actionPath = int.Parse(val[idx + 3]) / 100f;
      startLocation = SaveGame.StringToVector3(val[idx + 4], "*");
      targetLocation = SaveGame.StringToVector3(val[idx + 5], "*");
      meshAnimator.LoadSaveString(val[idx + 6]);
    }
    if (data.currentHealth == -63) {
      meshAnimator.Stop();
      mainMeshRenderer.gameObject.SetActive(false);
      if (shadow) {
        shadow.gameObject.SetActive(false);
      }
    } else if (!Alive && !meshAnimator.Playing) {
      meshAnimator.Stop();
      meshAnimator.SetLastFrameFromAnimation(BrutallyKilled ? brutalAnimation : dieAnimation);
      meshAnimator.enabled = false;
    }
  }

  protected override void OnFrozen(bool set) {
    // Freezing stops the agent and holds frozenFrame. Thawing a living creature resumes walk if
    // the target is within seekRange, otherwise idle.
    agent.enabled = !set;
    if (set) {
      meshAnimator.SetFrame(frozenFrame);
      meshAnimator.enabled = false;
    } else {
      meshAnimator.enabled = true;
      if (!Alive) {
        return;
      }
      state = State.none;
      if (TargetInRange(seekRange)) {
        SetState(State.walk);
      } else {
        SetState(State.idle);
      }
    }
  }

  public override void Command_MoveToPosition(Vector3 position) {
    // The state is set first, because entering move resumes the agent before the destination is
    // given.
    SetState(State.move);
    Agent_SetDestination(position);
  }
}

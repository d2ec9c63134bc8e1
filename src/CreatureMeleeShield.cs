/*
 * Controls a shielded melee enemy whose Update dispatches on a state enum. Idle looks for player 0
 * within seekRange and without a wall in the way. Follow re-paths on an interval and swings once
 * in melee range; attack chains swings until the target leaves range, then it follows again. Hits
 * may play a hurt animation, and freezing pauses the agent and the animation. Timers, flags and
 * state go to a "="-separated save string that LoadObject_AdditionalInfo reads back field by
 * field.
 */
using static Game;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class CreatureMeleeShield : Creature
{
	[Header("Links")]
	[SerializeField]
	private MeshAtlasAnimation meshAnimator;

	[Header("Animations")]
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
    private string buffAnimation;

	[Header("Settings")]
	[SerializeField]
    private float seekRange = 10f;
	[SerializeField]
    private float hitRangeOffset = 0.1f;
	[SerializeField]
    private float attackCooldown = 0.5f;
	[SerializeField]
    private string brutalAnimation = "";

	[Header("Sounds")]
	[SerializeField]
    private AudioClip soundAlarm;
	[SerializeField]
    private AudioClip soundDamage;
	[SerializeField]
    private AudioClip soundHitGround;
	[SerializeField]
    private RangeFloat soundPitch = new RangeFloat(1f, 1f);

    /// <summary>
    /// Starts as none so that OnStart only picks idle when loading has not already restored a
    /// state.
    /// </summary>
    private State state = State.none;
    /// <summary>
    /// Paces both re-pathing in follow and player scans during move, with a 0.5 s interval.
    /// </summary>
    private IntervalTimer followTimer = new IntervalTimer();
    private IntervalTimer seekTimer = new IntervalTimer();
    /// <summary>
    /// Paces re-checks in the attack state, using attackCooldown as its interval.
    /// </summary>
    private IntervalTimer cooldownTimer = new IntervalTimer();

    private Creature player;
    /// <summary>
    /// True from Attack until the attack animation calls OnAttackEnd; while set, UpdateAttack does
    /// nothing.
    /// </summary>
    private bool attacking = false;
    /// <summary>
    /// Once hit, idle no longer skips an invisible player outright. CheckForPlayer still ignores an
    /// invisible player while the creature is not alarmed.
    /// </summary>
    private bool damaged = false;

    protected override MeshAtlasAnimation CreatureMeshAnimator => this.meshAnimator;

    /// <summary>
    /// Saved as integers, so the order of members is part of the save format.
    /// </summary>
    enum State
    {
        none = -1,
        idle,
        follow,
        attack,
        move,
        hurt,
        dead,
        buff
    }

    /// <summary>
    /// The timers are set up on every start, including after a load, and the load then overwrites
    /// their current times.
    /// </summary>
    protected override void OnStart()
    {
        this.seekTimer.Initialize(1f);
        this.followTimer.Initialize(0.5f);
        this.cooldownTimer.Initialize(this.attackCooldown);
        this.player = Level.GetPlayer(0);

        if (this.state == State.none)
        {
            this.SetState(State.idle);
        }
    }

    private void Update()
    {
        // Dead, cinematic and frozen states each stop the update entirely, including ground and
        // shading checks.
        if(this.Alive == false)
		{
            return;
		}

        if (CinematicHud.IsOn)
        {
            return;
        }

        if (Frozen)
        {
            return;
        }

        // A dead player sends the creature to idle and keeps it there.
        if (this.player && this.player.Alive == false)
        {
            if (this.state != State.idle)
                this.SetState(State.idle);
            return;
        }

        if (this.state == State.idle)
        {
            this.UpdateIdle();
        }
        else if (this.state == State.follow)
        {
            this.UpdateFollowing();
        }
        else if (this.state == State.move)
        {
            this.UpdateMove();
        }
        else if (this.state == State.attack)
        {
            this.UpdateAttack();
        }

        this.CheckGroundType();
        this.UpdateShading();
    }

    private void UpdateIdle()
	{
        if (this.player && this.damaged == false && this.player.IsInvisible())
		{
            return;
		}

        this.CheckForPlayer();
    }

    /// <summary>
    /// Unlike UpdateIdle, this dereferences player without a null check. The two rays start half a
    /// unit up and are limited to seekRange. The player counts as seen when no wall layer was hit
    /// or the wall is farther than the player.
    /// </summary>
    private void CheckForPlayer()
	{
        if (!this.Alarmed && player.IsInvisible())
        {
            return;
        }
        Vector3 direction = this.player.LocalTransform.position - this.LocalTransform.position;
        if (direction.magnitude > this.seekRange)
        {
            return;
        }
        RaycastHit hitPlayer;
        Physics.Raycast(this.LocalTransform.position + Vector3.up * 0.5f, direction.normalized, out hitPlayer, this.seekRange, (int)Defines.layers.player);
        RaycastHit hitWall;
        Physics.Raycast(this.LocalTransform.position + Vector3.up * 0.5f, direction.normalized, out hitWall, this.seekRange, (int)Defines.layers.wall);
        if (hitWall.collider == null || hitWall.distance > hitPlayer.distance)
        {
            if (hitPlayer.collider)
            {
                if (!this.Alarmed)
                {
                    // The alarm sound plays only on the first sighting.
                    SoundPlayer.PlaySound(this.audioSource, this.soundAlarm, 1f, this.soundPitch.Random);
                    this.SetAlarmed(true);
                }

                // Sightings call FollowTarget again, which keeps re-pathing toward the player.
                this.FollowTarget(this.player);
            }
        }
    }

    private void UpdateFollowing()
    {
        // On each timer tick it falls back to idle if the target is gone or no path can be set.
        if (this.followTimer.Ticks())
        {
            if (this.targetCreature == null)
            {
                this.SetState(State.idle);
                return;
            }

            if (this.Agent_SetDestination(this.targetCreature.LocalTransform.position, true) == false)
			{
                this.SetState(State.idle);
                return;
			}

            this.RandomizePath(0.2f);
        }

        // The range check runs every frame, independent of the re-path interval.
        if (this.TargetInCreatureRange())
        {
            this.Agent_Stop();
            this.Attack();
        }
    }

    /// <summary>
    /// Sets the state first so the agent is resumed before the destination is given.
    /// </summary>
    public override void Command_MoveToPosition(Vector3 position)
    {
	    this.SetState(State.move);
	    this.Agent_SetDestination(position, true);
    }

    private void UpdateMove()
	{
        // Arrival within 0.1 units ends the move; until then the creature scans for the player on
        // each followTimer tick.
        if (this.agent.remainingDistance < 0.1f)
		{
            this.SetState(State.idle);
		}
        if (this.followTimer.Ticks())
        {
            this.CheckForPlayer();
		}
	}

    /// <summary>
    /// Strict comparison against melee range plus extraRange: with a range of 1.5, a target at 1.4
    /// counts and one at 1.5 does not.
    /// </summary>
    private bool TargetInCreatureRange(float extraRange = 0f)
	{
        if (this.targetCreature == null) return false;
        return (this.targetCreature.LocalTransform.position - this.LocalTransform.position).magnitude < this.info.attackRangeMelee + extraRange;
    }

    private void UpdateAttack()
    {
        if (this.attacking)
        {
            return;
        }

        // While not swinging, the creature waits for the cooldown tick, then swings again or falls
        // back to follow.
        if (this.cooldownTimer.Ticks())
        {
            if (this.TargetInCreatureRange())
            {
                this.Attack();
            }
            else
            {
                this.SetState(State.follow);
            }
        }
    }

    protected override void OnLateUpdate()
    {
        if (this.LocalTransform.position.y < 0.05f || this.LocalTransform.position.y > 0.05f)
        {
            this.SetPosition(this.LocalTransform.position);
        }
    }

    public void SetPosition(Vector3 position)
	{
        this.LocalTransform.position = position;
	}

    /// <summary>
    /// Only an attack in progress can be interrupted, and only when not frozen and a hurt animation
    /// exists.
    /// </summary>
    public override void Interupt()
    {
        if (this.state == State.attack)
        {
			if (Frozen == false && this.hurtAnimation != "")
			{
				SoundPlayer.PlaySound(this.audioSource, this.soundDamage, 1f, this.soundPitch.Random);
				this.SetState(State.hurt);
			}
        }
    }

    protected override void OnDamaged(Vector3 direction, int healthTaken, int armorTaken, bool showEffects, Creature attacker)
    {

        this.damaged = true;
        // A hit has a 10% chance to interrupt an attack and a 30% chance in any other state.
        float chance = this.state == State.attack ? 0.1f : 0.3f;
		if (Frozen == false && UnityEngine.Random.Range(0f, 1f) < chance && hurtAnimation != "")
		{
			SoundPlayer.PlaySound(this.audioSource, this.soundDamage, 1f, this.soundPitch.Random);
			this.SetState(State.hurt);
		}

        this.SpawnFx_Damaged(direction, Vector3.zero, 1);
    }

    private void OnHurtEnd()
    {
        if (this.TargetInCreatureRange())
        {
            this.Attack();
        }
        else
		{
            this.SetState(State.follow);
        }
    }

    public void OnWeaponSwing()
	{
        SoundPlayer.PlaySound(this.audioSource, ref SoundPlayer.SoundBank.weaponSwing, 1f);
    }

    /// <summary>
    /// Damage is applied only if the target is still within melee range plus hitRangeOffset, which
    /// is a little wider than the range that starts the swing.
    /// </summary>
    public void OnAttack()
    {
        if (this.TargetInRange(info.attackRangeMelee + hitRangeOffset))
        {
            int damage = GameUtil.GetAdjustedDamage(base.MeleeDamage);
            this.targetCreature.Damage(damage, this.LocalTransform.position, ElementalEffect.none, (bool)this, null, this);
        }
    }

    /// <summary>
    /// Chains another swing directly, without waiting for the cooldown, while the target stays
    /// within the widened range.
    /// </summary>
    private void OnAttackEnd()
    {
        this.attacking = false;
        if (this.TargetInRange(this.info.attackRangeMelee + this.hitRangeOffset))
        {
            this.Attack();
        }
        else
        {
            this.SetState(State.follow);
        }
    }

    private void SetState(State newState)
    {
        // Repeated requests for the current state are ignored, so follow does not restart its walk
        // animation when asked again.
        if (this.state == newState)
        {
            return;
        }

        this.state = newState;

        if (this.state == State.idle)
        {
            this.Agent_Stop();
            this.meshAnimator.PlayAnimation(this.idleAnimation);
        }

        if (this.state == State.follow)
        {
            this.Agent_Resume();
            this.meshAnimator.PlayAnimation(this.walkAnimation);
            // followTimer is set to 99% of its interval on entering follow.
            this.followTimer.SetCurrentTimePercent(0.99f);
        }

        if (this.state == State.move)
        {
            this.Agent_Resume();
            this.meshAnimator.PlayAnimation(this.walkAnimation);
            this.followTimer.SetCurrentTimePercent(0.99f);
        }

        if (this.state == State.hurt)
        {
            this.Agent_Stop();
            this.meshAnimator.PlayAnimation(this.hurtAnimation, () => { this.OnHurtEnd(); });
        }

        if (this.state == State.buff)
		{
            this.Agent_Stop();
            this.meshAnimator.PlayAnimation(this.buffAnimation);
		}
    }

    /// <summary>
    /// SetState(attack) is a no-op when already attacking, so the animation and callback are
    /// started here on every call.
    /// </summary>
    public void Attack()
    {
        this.SetState(State.attack);
        this.meshAnimator.PlayAnimation(this.attackAnimation, () => { this.OnAttackEnd(); });
        this.attacking = true;
    }

    public void FollowTarget(Creature creature)
    {
        this.targetCreature = creature;

        // Without an agent or a valid path the target is still stored, but the state does not
        // change.
        if (this.agent && this.Agent_SetDestination(this.targetCreature.LocalTransform.position, true))
        {
            this.RandomizePath(0.2f);
            this.SetState(State.follow);
        }
    }

    protected override void OnBrutallyKilled()
	{
        this.meshAnimator.PlayAnimation(this.brutalAnimation);

		if (this.CanSpawnSpillFx)
        {
            // Delays the spill effect by 0.35 s and hides the shadow at once.
            StartCoroutine(SpawnDieGroundFxWithDelay(0.35F));
        }
		if (this.shadow)
		{
            this.shadow.gameObject.SetActive(false);
		}
    }

    public void OnBuff()
	{

	}

    public void OnBuffEnd()
	{
        this.SetState(State.idle);
    }

    private IEnumerator SpawnDieGroundFxWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Gore settings and CanSpawnSpillFx are checked again after the delay because they may
        // have changed.
        if (GameSettings.GoreAmount > 0 && this.CanSpawnSpillFx && GameUtil.Gore_SpawnSpill_Roll())
        {
            Instantiate(this.info.fxSpill, LocalTransform.position, Quaternion.identity);
        }
    }

    /// <summary>
    /// Disabling the component stops Update. The death animation's end callback plays the
    /// ground-hit sound and the effects.
    /// </summary>
    protected override void OnKilled()
    {
        SoundPlayer.PlaySound(this.audioSource, this.soundDie, 1f, this.soundPitch.Random);
        this.SetState(State.dead);
        this.SpawnFx_Killed(Vector3.zero);
        this.meshAnimator.PlayAnimation(this.dieAnimation, this.OnDeathAnimationEnds);

        this.creatureCollider.enabled = false;
        this.enabled = false;
    }

    private void OnDeathAnimationEnds()
	{
        SoundPlayer.PlaySound(this.audioSource, this.soundHitGround);
        SpawnFx_OnDeathAnimation(Vector3.zero);
    }

    protected override void OnDeAlarmed()
    {
        if (this.Alive)
        {
            this.SetState(State.idle);
        }
    }

    /// <summary>
    /// Produces "=state=target=attacking=damaged=follow=seek=cooldown=animation". The flags are
    /// written as "1" or "0", and the timer times are stored as hundredths truncated to int.
    /// </summary>
    protected override string SaveObject_AdditionalInfo()
    {
        return "=" +
            ((int)this.state).ToString() + "=" +
            (this.targetCreature ? this.targetCreature.UID : "x") + "=" +
            (this.attacking ? "1" : "0") + "=" +
            (this.damaged ? "1" : "0") + "=" +
            ((int)(this.followTimer.CurrentTime * 100)).ToString() + "=" +
            ((int)(this.seekTimer.CurrentTime * 100)).ToString() + "=" +
            ((int)(this.cooldownTimer.CurrentTime * 100)).ToString() + "=" +
            this.meshAnimator.SaveString;
    }

    protected override void LoadObject_AdditionalInfo(ref string[] val, int idx)
    {
        if (this.meshAnimator)
        {
            this.meshAnimator.Stop();
        }

        // The follow entry does not need a target here, so the state can be restored before the
        // target. FollowTarget then re-paths.
        this.SetState((State)int.Parse(val[idx + 0]));
        if (val[idx + 1] != "x")
        {
            this.targetCreature = Level.Player1;
        }

		if (this.state == State.follow && this.targetCreature)
		{
            this.FollowTarget(this.targetCreature);
		}

        // The saved timer times are applied after the state entry actions have run.
        this.attacking = val[idx + 2] == "1";
        this.damaged = val[idx + 3] == "1";
        this.followTimer.SetTime(int.Parse(val[idx + 4]) / 100f);
        this.seekTimer.SetTime(int.Parse(val[idx + 5]) / 100f);
        this.cooldownTimer.SetTime(int.Parse(val[idx + 6]) / 100f);
        this.meshAnimator.LoadSaveString(val[idx + 7]);

        if (this.state == State.attack && this.meshAnimator.Playing)
        {
            this.meshAnimator.SetOnAnimationEndCallback(this.OnAttackEnd);
        }

        if (this.Alive == false)
        {
            this.enabled = false;
        }

		// A brutally killed creature stays stopped with its renderer hidden.
		if (this.BrutallyKilled)
		{
            this.meshAnimator.Stop();
            this.mainMeshRenderer.gameObject.SetActive(false);
            return;
		}

        // A dead creature whose animation has ended is shown on the final frame of its die
        // animation.
        if (!this.Alive && !this.meshAnimator.Playing)
        {
			this.meshAnimator.Stop();
            this.meshAnimator.SetLastFrameFromAnimation(this.BrutallyKilled ? brutalAnimation : dieAnimation);
        }
    }

    /// <summary>
    /// Freezing disables the agent, holds frozenFrame and stops the animator. Thawing re-enables
    /// the animator and, for a living creature, clears the state to none so the same-state guard
    /// does not block the next SetState. It then follows if the target is within seekRange,
    /// otherwise it goes idle.
    /// </summary>
    protected override void OnFrozen(bool set)
	{
        this.agent.enabled = !set;
        if (set)
		{

            this.meshAnimator.SetFrame(this.frozenFrame);
            this.meshAnimator.enabled = false;
		}
        else
		{
            this.meshAnimator.enabled = true;
            if (!this.Alive)
            {
                return;
            }

			//Resets any of the current state
			this.state = State.none;

			if (this.TargetInRange(this.seekRange))
			{
				this.SetState(State.follow);
			}
			else
			{
				this.SetState(State.idle);
			}
		}
    }
}

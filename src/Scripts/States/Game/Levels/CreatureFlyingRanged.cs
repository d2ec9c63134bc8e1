/*
 * Drives a flying creature that spots the player from Idle, flies straight at its target, and
 * otherwise wanders along random headings. Update handles detection and the roam timer.
 * FixedUpdate moves it by transform and reacts to solid geometry within 0.3 units: a blocked
 * follow turns into roaming, and a blocked roam picks a new heading. A roam leg that ends with the
 * target visible within 20 units goes back to Follow.
 */
using UnityEngine;

public class CreatureFlyingRanged : Creature
{
    private enum State
    {
        Idle,
        Follow,
        Roam,
        Attack,
        Falling,
        Dead
    }

    [SerializeField]
    private MeshAtlasAnimation meshAnimator;

    [SerializeField]
    private RangeFloat roamInterval;

    private State state;

    private float roamTimer;

    private Vector3 roamTargetDirection;

    private Vector3 roamCurrentDirection;

    private void Update()
    {
        switch (state)
        {
            case State.Idle:
                UpdateIdle();
                break;
            case State.Follow:
                UpdateFollow();
                break;
            case State.Roam:
                UpdateRoam();
                break;
        }
    }

    private void UpdateIdle()
    {
        Vector3 toPlayer = Level.Player1.transform.position + Vector3.up * 0.4f - base.transform.position;
        if (toPlayer.magnitude <= 20f && Physics.Raycast(base.transform.position, toPlayer.normalized, 20f, (int)Game.Defines.layers.player))
        {
            SetAlarmed(value: true);
            SetState(State.Follow);
            targetCreature = Level.Player1;
        }
    }

    private void UpdateFollow()
    {
    }

    private void UpdateRoam()
    {
        // The target heading is normalized before easing, so the factor of 5 in
        // PickRandomDirection does not change speed.
        roamCurrentDirection = Vector3.Lerp(roamCurrentDirection, roamTargetDirection.normalized, Time.deltaTime * 4f);
        roamTimer -= Time.deltaTime;
        if (roamTimer <= 0f)
        {
            roamTimer = 0f;
            if (TargetInSight(20f))
            {
                SetState(State.Follow);
            }
            else
            {
                PickRandomDirection();
            }
        }
    }

    private void FixedUpdateFollow()
    {
        Vector3 movement = TargetDirection * info.moveSpeed * Time.deltaTime;
        base.transform.position += movement;
        if (Physics.Raycast(base.transform.position, TargetDirection, out var _, 0.3f, (int)Game.Defines.layers.solidCollision))
        {
            SetState(State.Roam);
        }
    }

    private void FixedUpdateRoam()
    {
        Vector3 movement = roamCurrentDirection * info.moveSpeed * Time.deltaTime;
        base.transform.position += movement;
        if (Physics.Raycast(base.transform.position, roamCurrentDirection, out var _, 0.3f, (int)Game.Defines.layers.solidCollision))
        {
            PickRandomDirection();
        }
    }

    private void SetState(State newState)
    {
        // This local shadows the field and holds the state being left.
        State state = this.state;
        this.state = newState;
        if (this.state == State.Roam)
        {
            // Entering Roam picks a fresh heading and leg time before the first roam step.
            PickRandomDirection();
            UpdateRoam();
        }

        if (this.state == State.Attack)
        {
            Attack();
        }
        else if (state == State.Attack)
        {
            // Leaving Attack switches the animation back to move.
            meshAnimator.PlayAnimation("move");
        }
    }

    /// <summary>
    /// When the fire animation ends, the callback returns the creature to Follow.
    /// </summary>
    private void Attack()
    {
        meshAnimator.PlayAnimation("fire");
        meshAnimator.SetOnAnimationEndCallback(OnAttackEnd);
    }

    public void FireProjectile()
    {
    }

    private void OnAttackEnd()
    {
        SetState(State.Follow);
    }

    private void PickRandomDirection()
    {
        roamTargetDirection = GameUtil.RandomDirecton3D() * 5f;
        // Each leg's duration is drawn from roamInterval.
        roamTimer = roamInterval.Random;
    }

    private void FixedUpdate()
    {
        switch (state)
        {
            case State.Follow:
                FixedUpdateFollow();
                break;
            case State.Roam:
                FixedUpdateRoam();
                break;
        }
    }
}

/*
 * An eye creature at the level end. Its Update animates idle behaviour and also drives the final
 * sequence. While idle, the eyelid blinks at random intervals, and the eye either tracks a player
 * within followPlayerDistance or drifts between random offsets. StartEndSequence locks input and
 * switches to ending; Update then pulls the player toward the creature and turns them to face
 * lookAtTransform while the eye shakes. The EndSequence coroutine then plays sounds, fires
 * DivineBlast and sprays gore, and either finishes the level or, for a fake ending, powers the
 * Passage's linked nodes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelEnd : PowerNode
{
    private enum State
    {
        idle,
        ending
    }

    private static LevelEnd instance;

    [SerializeField] private int endFrame = 6;
    [SerializeField] private Transform eyelid;
    [SerializeField] private Transform eye;
    [SerializeField] private RangeFloat blinkInterval;
    [SerializeField] private RangeFloat lookInterval;
    [SerializeField] private float blinkSpeed = 7f;
    [SerializeField] private float lookSpeed;
    [SerializeField] private RangeFloat eyeMoveX;
    [SerializeField] private RangeFloat eyeMoveY;
    [SerializeField] private bool secretEnding = false;
    [SerializeField] private AnimationCurve blinkCurve;
    [SerializeField] private AnimationCurve lookCurve;
    [SerializeField] private Transform lookTransform;
    [SerializeField] private MeshAtlasAnimation meshAnimator;
    [SerializeField] private Transform lookAtTransform;
    [SerializeField] private ParticleSpawnInfo particleSpawnInfo;
    [SerializeField] private AudioClip soundFear;
    [SerializeField] private AudioClip soundGore;
    [SerializeField] private float followPlayerDistance = 2f;

    /// <summary>
    /// Reads the most recently started instance, since every Start overwrites the static field.
    /// </summary>
    public static bool Active { get { return instance != null && instance.state == State.ending; } }

    /// <summary>
    /// Rest position of the eye in local space; every look target is an offset from it.
    /// </summary>
    private Vector3 zeroEyePosition = new Vector3(0f, 0.5f, 0.015f);
    private Vector3 targetEye;
    private Vector3 startEye;
    private float eyelidWaitTimer;
    private float eyelidBlinkTimer;
    private float lookWaitTimer;
    private float lookMoveTimer;
    private bool playerInRange;
    private float shakeTimer;
    private State state = State.idle;
    private bool fakeEnding;

    private void Start()
    {
        instance = this;
        eyelidBlinkTimer = 0f;
        eyelidWaitTimer = blinkInterval.Random;
        startEye = zeroEyePosition;
        targetEye = startEye + Vector3.right * eyeMoveX.Random + Vector3.up * eyeMoveY.Random;
    }

    private void Update()
    {
        bool whoAmINear;

        if(state == State.ending)
        {
            PlayerController player = Level.Player1;

            // look at you
            var playerTarget = transform.position;
            // Keeps the player's own height so the pull is horizontal only.
            playerTarget.y = player.transform.position.y;
            // A factor of deltaTime * 4.5 closes about 7.5% of the remaining distance per frame at
            // 60 fps, easing the player in.
            var newPos = Vector3.Lerp(player.transform.position, playerTarget, Time.deltaTime * 4.5f);
            player.transform.position = newPos;

            var cameraAngles = player.transform.eulerAngles;

            // Unwraps the yaw so the lerp takes the short way: with player yaw 350 and target 10,
            // 350 - 10 = 340 > 50, so the yaw becomes -10 and it lerps from -10 to 10.
            if (cameraAngles.y > 180f)
            {
                if(cameraAngles.y - lookAtTransform.eulerAngles.y > 50)
                {
                    cameraAngles.y -= 360;
                }
            }
            var updatedAngles = Vector3.Lerp(cameraAngles, lookAtTransform.eulerAngles, Time.deltaTime * 4f);
            // Pitch and roll are zeroed so the player stays level.
            updatedAngles.x = 0;
            updatedAngles.z = 0;
            player.transform.localEulerAngles = updatedAngles;
        }

        // eye lid
        eyelidWaitTimer -= Time.deltaTime;
        if(eyelidWaitTimer < 0)
        {
            eyelidBlinkTimer += Time.deltaTime * blinkSpeed;
            // Y scale runs from 0.48 at curve value 0 to 1.0 at value 1, so a value of 0.5 gives
            // 0.74. The timer is clamped to 1 so the curve's end is held.
            eyelid.localScale = new Vector3(1f, 0.48f + 0.52f * blinkCurve.Evaluate(Mathf.Min(eyelidBlinkTimer, 1f)), 1f);
            if(eyelidBlinkTimer >= 1f)
            {
                eyelidBlinkTimer = 0f;
                eyelidWaitTimer = blinkInterval.Random;
            }
        }

        // eye

        var playerToEyeDistance = (transform.position - Level.GetPlayer(0).transform.position);
        whoAmINear = playerToEyeDistance.magnitude < followPlayerDistance;

        // Drift timers restart only on the frame the player leaves range.
        if (whoAmINear != playerInRange)
        {
            playerInRange = whoAmINear;
            if (!playerInRange)
            {
                lookMoveTimer = 0f;
                lookWaitTimer = lookInterval.Random;
            }
        }

        if (playerInRange)
        {
            lookTransform.forward = (Level.GetPlayer(0).transform.position - lookTransform.position).normalized;
            // Unity reports this yaw in the range 0 to 360, so values up to 90 mean turned one way
            // and values near 270 to 360 mean turned the other way.
            float value = lookTransform.localEulerAngles.y;

            Vector2 shakeVector = Vector2.zero;
            if (state == State.ending)
            {
                shakeTimer -= Time.deltaTime;
                if (shakeTimer <= 0.0f)
                {
                    // A new jitter of up to ±0.2 is drawn every 0.075 s. On other frames
                    // shakeVector stays zero, so the lerp pulls the eye back toward its tracked
                    // spot.
                    shakeTimer = .075f;
                    shakeVector.x = UnityEngine.Random.Range(-.2f, .2f);
                    shakeVector.y = UnityEngine.Random.Range(-.2f, .2f);
                }
            }

            if (value <= 90f)
            {
                // For example, 45° gives 0.5, so the eye targets half of eyeMoveX.min.
                var relativeRotation = value / 90f;  // how far is it to +90 degress

                eye.localPosition = Vector3.Lerp(eye.transform.localPosition, zeroEyePosition + Vector3.right * eyeMoveX.min * relativeRotation + Vector3.right * shakeVector.x + Vector3.up * shakeVector.y, Time.deltaTime * 3);
            }
            else
            {
                // For example, 315° becomes 45, giving 1 - 0.5 = 0.5 of eyeMoveX.max; exactly 270°
                // gives the full max.
                value -= 270f;
                var relativeRotation = value / 90f; // how far is it to -90 degress
                relativeRotation = 1f - relativeRotation;

                eye.localPosition = Vector3.Lerp(eye.transform.localPosition, zeroEyePosition + Vector3.right * eyeMoveX.max * relativeRotation + Vector3.right * shakeVector.x + Vector3.up * shakeVector.y, Time.deltaTime * 3);
            }
        }
        else
        {
            lookWaitTimer -= Time.deltaTime;

            if (lookWaitTimer < 0f)
            {
                // Drift speed also uses blinkSpeed, so with the default of 7 one move takes 1/7 s.
                lookMoveTimer += Time.deltaTime * blinkSpeed;
                eye.localPosition = Vector3.Lerp(startEye, targetEye, lookCurve.Evaluate(Mathf.Min(1f, lookMoveTimer)));
                if (lookMoveTimer >= 1f)
                {
                    lookMoveTimer = 0f;
                    lookWaitTimer = lookInterval.Random;
                    // The next move starts where this one ended.
                    startEye = eye.localPosition;
                    targetEye = zeroEyePosition + Vector3.right * eyeMoveX.Random + Vector3.up * eyeMoveY.Random;
                }
            }
        }
    }

    private IEnumerator EndSequence()
    {
        SoundPlayer.PlaySound(soundFear, SoundPlayer.SoundChannelType.general, .6f);
        // Total timing: fear sound, 0.6 s, blast, 0.35 s, gore, 0.6 s, then the ending.
        yield return new WaitForSeconds(.6f);

        DivineBlast.Instance.Fire();
        
        yield return new WaitForSeconds(.35f);

        SoundPlayer.PlaySound(soundGore, SoundPlayer.SoundChannelType.general, 1f);

        meshAnimator.Stop();
        meshAnimator.SetFrame(endFrame);
        
        int goreAmount = GameUtil.Gore_GetAmount(ref particleSpawnInfo.amount);
        for (int i = 0; i < goreAmount; ++i)
        {
            GameParticle particle = ObjectsPool.Spawn_ParticleSmall(particleSpawnInfo.Particle, meshAnimator.transform.position + meshAnimator.transform.forward * .1f);
            
            // The pool can return no particle; those spawns are skipped.
            if (particle)
            {
                particle.SetNormal(transform.forward, 0.1f);
            }
        }

        yield return new WaitForSeconds(.6f);

        if(!fakeEnding) 
        {
            Game.Pause(true);
            Level.Player1.GetFader().FadeOut(false);
            Level.FinishLevel(secretEnding, false);
            
            // The achievement is granted only for a secret ending while the active episode id is
            // 0.
            if(secretEnding && LiveData.ActiveEpisodeId == 0)
                ZENVOTRO.Achievements.AchieveSafe("secret1");
        }
        else
            this.GetComponent<Passage>().ActivatePowerNodes();
    }

    internal void StartEndSequence()
    {
        // Timer, input and controller are stopped before the state changes, so the pull in Update
        // acts on a player who cannot move.
        Level.SetGameplayTimerRunning(false);
        Level.GetPlayer(0).LockInput();
        Level.Player1.EnableController(false);
        state = State.ending;
        StartCoroutine(EndSequence());
    }

    internal void SetFakeEnding()
    {
        fakeEnding = true;
    }
}

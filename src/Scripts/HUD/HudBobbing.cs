/*
 * Each frame, the player counts as moving only when moving with the minimap hidden and no
 * transition running; while moving, timer swings between 0 and 1 and samples two curves into an
 * offset for weaponsTransform. A change in that state starts a blend in which lerpTime climbs to 1
 * and the weapons ease toward the bob offset or back to zero. After the blend, the offset is
 * written directly. Walking halves both bob speeds.
 */
using UnityEngine;

// Bobs the weapon view while the player is moving
public class HudBobbing : MonoBehaviour
{
    public AnimationCurve bobCurve;
    public AnimationCurve bobVerticalCurve;
    
    public RectTransform weaponsTransform;

    public PlayerController player;
    public Transform        cameraHolder;

    public float bobSpeed    = 2;
    public float camBobSpeed = 3;
    public float camBobValue = 0.05f;
    public float bobValue    = 30;

    public float timer = 0f;

    private bool movingUp = true;

    Vector3 bobPos = Vector3.zero;

    private float camBobTimer;

    private void Start()
    { }

    private float lerpTime;
    private bool  lerping;
    
    // Update is called once per frame
    void Update()
    {
        bool playerMoving = player.Moving && player.minimap.Shown == false && player.transitioner.Transitioning == false ;

        // Compares against the field from the previous frame, which the local of the same name
        // shadows.
        if (playerMoving != this.playerMoving)
            Lerp();

        this.playerMoving = playerMoving;

        if ( lerping )
        {
            if ( playerMoving )
                lerpTime += Time.deltaTime * 1.2f;
            else
                lerpTime += Time.deltaTime * 1.5f;
            
            if ( lerpTime >= 1 )
            {
                lerpTime = 1;
                lerping = false;
            }

            if ( playerMoving )
                weaponsTransform.localPosition = Vector3.Lerp(weaponsTransform.localPosition, bobPos, lerpTime);
            else
                weaponsTransform.localPosition = Vector3.Lerp(weaponsTransform.localPosition, Vector3.zero, lerpTime);
        }

        if ( !playerMoving )
            return;
        
        if (movingUp)
        {
            timer += Time.deltaTime * ( player.Walking ? bobSpeed*0.5f :  bobSpeed);
        }
        else
        {
            timer -= Time.deltaTime * (player.Walking ? bobSpeed*0.5f : bobSpeed);
        }

        // Overshoot is clamped and flips direction, so timer sweeps 0 to 1 and back; at bobSpeed 2
        // one sweep takes 0.5 s running and 1 s walking.
        if (timer > 1 || timer < 0)
        {
            timer = Mathf.Clamp(timer, 0, 1);
            movingUp = !movingUp;
        }

        camBobTimer += Time.deltaTime * ( player.Walking ? camBobSpeed*0.5f : camBobSpeed);
        if (camBobTimer >= 1)
        {
            camBobTimer -= 1f;
            if (camBobTimer > 1)
            {
                camBobTimer = 0;
            }
        }

        float factor = GameSettings.WeaponBobbingFactor;
        float value  = bobCurve.Evaluate(1.0f - timer) * factor;
        float gval   = bobVerticalCurve.Evaluate(1.0f - timer) * factor;

        // With bobValue 30, x runs from -30 at curve value 0 to +30 at 1, and y runs from -30 when
        // gval is 0 to 0 when gval is 1; WeaponBobbingFactor scales both curve values first.
        float a = bobValue;
        float g = -bobValue;

        bobPos.x = -a + value * (2 * a);
        bobPos.y = (1 - gval) * g;

        if ( lerping == false )
            weaponsTransform.localPosition = bobPos;
    }
    
    private bool playerMoving = false;
    private void Lerp()
    {
        lerpTime = 0;
        lerping = true;
    }
}

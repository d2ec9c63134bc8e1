/*
 * When an allowed collider enters the box trigger, this blends the scene's ambient settings from
 * whatever is current to the target passed to Setup, over about two thirds of a second. Power-node
 * activation shows the trigger object, and being targeted by another node hides it. The trigger
 * can only fire while it is shown. SetSizeParameter resizes the box in whole cells, starting from
 * the object's own cell.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class AmbientTrigger : PowerNode
{
    [SerializeField]
    BoxCollider boxCollider;

    /// <summary>
    /// When empty, any collider starts the transition; otherwise only colliders with exactly this
    /// tag do.
    /// </summary>
    public string validTag = "";
    readonly float transitionSpeed = 1.5f;
    float timer;

    bool weather = true;
    bool ambientSound = true;

    AmbientData currentAmbient;
    AmbientData targetAmbient;

    bool transition;


    void Start()
    {
        if (boxCollider == null)
        {
            boxCollider = GetComponent<BoxCollider>();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!string.IsNullOrEmpty(validTag))
        {
            if (other.tag != validTag)
                return;
        }

        StartTransition();
    }

    void StartTransition()
    {
        timer = 0;

        // Fog mode is an enum and cannot be interpolated, so it switches at once while the rest is
        // blended in Update.
        RenderSettings.fogMode = targetAmbient.fogMode;

        currentAmbient = AmbientData.Current;

        transition = true;
    }

    public void Setup(AmbientData ambient, bool _weather, bool _ambientSound)
    {
        targetAmbient = ambient;
        currentAmbient = AmbientData.Current;
        weather = _weather;
        ambientSound = _ambientSound;
    }

    void Update()
    {
        if (transition)
        {
            // At 1.5 per second the lerp factor reaches 1 after about 0.67 s. The factor is
            // clamped to 1 on the last step, and the target then becomes the new current ambient.
            timer = timer + (transitionSpeed * Time.deltaTime);
            AmbientData.Lerp(currentAmbient, targetAmbient, Mathf.Min(timer, 1));

            if (timer >= 1)
            {
                transition = false;
                AmbientData.Current = targetAmbient;
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = debugBox;
        Gizmos.DrawCube(transform.transform.position + (Vector3.up * .5f), Vector3.one * .9f);
    }

    #region Power Node

    internal override void OnPowerNodeActivated()
    {
        gameObject.SetActive(true);
    }

    internal override void OnTargeted(PowerNode pointer)
    {
        gameObject.SetActive(false);
    }
    #endregion

    public void SetSizeParameter(int param1)
    {
        // Example: param1 2 gives a 3x1x1 box, and param1 4 gives 3x1x3, because values above 2
        // grow both x and z by param1 minus 2.
        Vector3 size = Vector3.one;
        if (param1 <= 2)
        {
            size += Vector3.right * param1;
        }
        else
        {
            size += Vector3.one * (param1 - 2);
        }
        size.y = 1;
        boxCollider.size = size;

        // Offsets the centre so the box extends into +x and +z from the object's cell; for
        // example, size 3 gives centre x 1.
        boxCollider.center = new Vector3((size.x - 1) * .5f, .5f, (size.z - 1) * .5f);
    }

    static Color debugBox = new Color(.7f, .7f, 1, .5f);
}

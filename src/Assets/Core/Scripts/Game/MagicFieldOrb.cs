/*
 * An orb linked to a magic field type. It is registered with Level at Start. When destroyed, it
 * powers its linked nodes and then asks Level how many of its type remain undestroyed. At zero,
 * Level disables the fields of that type, the screen blinks and a notice names the barrier;
 * otherwise a notice shows the remaining count. OnLoad reapplies the destroyed look after loading.
 */
using UnityEngine;

public class MagicFieldOrb : Interactable
{
    public MagicFieldType FieldType { get { return type; } }
    public bool Destroyed { get { return destructable.IsDestroyed(); } }

    [SerializeField] private MagicFieldType type;
    [SerializeField] private Color blinkColor;
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private Destructable destructable;

    private void Start()
    {
        Level.RegisterMagicFieldOrb(this);
    }

    public void OnMagicOrbDestroyed()
    {
        ActivatePowerNodes();

        int undestroyed = Level.UndestroyedMagicFields(type);
        if (undestroyed == 0)
        {
            Level.DisableMagicFields(type);
            GameUtil.Blink(blinkColor);
            string hex = ColorUtility.ToHtmlStringRGB(blinkColor);
            // Capitalises only the first letter of the enum name, so a value named abc is shown as
            // Abc.
            string name = type.ToString().Substring(0, 1).ToUpper() + type.ToString().Substring(1);
            Notification.Show("<color=#" + hex + ">" + name + "</color> Magic Barrier disabled", Notification.Type.message, 2.5f);
            
        }
        else
        {
            string hex = ColorUtility.ToHtmlStringRGB(blinkColor);
            Notification.Show("<color=#" + hex + ">" + undestroyed + " more</color> to go!", Notification.Type.message, 2.5f);
        }

        // Audio and particles stop in both branches, and OnLoad does the same for an orb already
        // destroyed.
        Common_OnDestroy();
    }

    private void Common_OnDestroy()
    {
        GetComponent<AudioSource>().Stop();
        particles.Stop();
    }
    
    public void OnLoad()
    {
        if (destructable.IsDestroyed())
        {
            Common_OnDestroy();

            SetActivationState(true);
        }
    }
}

/*
 * When hit, the switch plays a sound, powers its linked nodes and freezes on its disabled
 * animation frame, with its collider and updates turned off. Saving records whether it can still
 * be shot; loading a 0 restores the disabled look without powering the nodes again.
 */
using UnityEngine;

public class ShootableSwitch : PowerNode, ISaveable
{
    [SerializeField] private int disabledFrame = 42;
    [SerializeField] private AudioClip hitSound;
    [SerializeField] private MeshAtlasAnimation meshAnimator;

    private bool shootable = true;
    private Saveable saveable = new Saveable();

    internal void Hit()
    {
        SoundPlayer.PlaySoundOnPosition(hitSound, transform.position, 1f, 1f, 15f);
        ActivatePowerNodes();

        Trigger();

        if(!saveable.Flagged)
            SaveGame.FlagSaveable(this);
    }

    private void Trigger()
    {
        meshAnimator.Stop();
        meshAnimator.SetFrame(disabledFrame);
        GetComponent<BoxCollider>().enabled = false;
        shootable = false;
        enabled = false;
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    public void LoadObject(ref string[] val)
    {
        if(val[1] == "0")
        {
            Trigger();
        }
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + (shootable ? "1" : "0");
    }
}

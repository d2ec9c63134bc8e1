/*
 * Plays a sound effect chosen by index when powered, either through its own AudioSource if one is
 * assigned or as a one-shot looked up from Game.Sounds. With a source, Setup starts playback at
 * once and power changes stop or restart it. Being targeted by any node other than a Deactivator
 * also stops it.
 */
using UnityEngine;

public class SoundTrigger : PowerNode, ISaveable
{
    [SerializeField] private AudioSource source;
    int param = 0;
    private Saveable saveable = new Saveable();

    public void Setup(int parameter)
    {
        param = parameter;

        if (source)
        {
            // The source path takes its clip from GetSoundFxSource, while the one-shot path uses
            // GetSoundFx.
            SoundFX sound = Game.Sounds.GetSoundFxSource(param);
            source.clip = sound.clip;
            source.maxDistance = sound.maxDistance;
            source.Play();
            source.volume = sound.volume;
        }
    }

    internal override void OnTargeted(PowerNode pointer)
    {
        if (pointer.GetComponent<Deactivator>() != null) return;

        if (source)
        {
            source.Stop();
        }
    }

    internal override void OnPowerNodeActivated()
    {
        SaveGame.FlagSaveable(this);

        if (source)
        {
            source.Play();
        }
        else
        {
            SoundFX sound = Game.Sounds.GetSoundFx(param);
            // inSpace sounds play at this position with the sound's own range; other sounds play
            // without a position.
            if (sound.inSpace)
            {
                SoundPlayer.PlaySoundOnPosition(sound.clip, transform.position, sound.volume, 1f, sound.maxDistance);
            }
            else
            {
                SoundPlayer.PlaySound(sound.clip, 1f, sound.volume);
            }
        }
    }

    internal override void OnPowerNodeDeactivated()
    {
        if (source) source.Stop();
    }

    public string SaveObject()
    {
        return saveable.ID.ToString();
    }

    public void LoadObject(ref string[] val)
    {
        // Only the ID is saved, so loading just restarts the source if there is one.
        if (source)
        {
            source.Play();
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}

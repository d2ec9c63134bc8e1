/*
 * When activated, it spawns the visual effect with index param half a unit above itself, hides
 * itself, and plays the explosion sound at a random pitch of 0.95 to 1.05 for index 0. Only the ID
 * is saved, and LoadObject hides the object, because a saved entry means it already fired.
 */
using UnityEngine;

public class EffectSpawner : PowerNode, ISaveable
{
    private int param;
    private bool triggered;

    private Saveable saveable = new Saveable();

    public void Setup(int parameter)
    {
        param = parameter;
    }

    internal override void OnPowerNodeActivated()
    {
        Vector3 position = transform.position + Vector3.up * 0.5f;
        SaveGame.FlagSaveable(this);
        GameObject effect = Game.Defines.GetVisualEffect(param);
        if (effect == null)
        {
            // An unknown index has already been flagged for saving but leaves the object active.
            return;
        }

        var ee = Instantiate(effect, position, Quaternion.identity);
        gameObject.SetActive(false);

        SoundFX sfx = Game.Sounds.GetSoundFx(SoundFXType.explosion);

        if (param == 0)
        {
            //PROCEDURAL EXPLOSION SOUND
            SoundPlayer.PlaySoundOnPosition(sfx.clip, position, 1f, Random.Range(0.95f, 1.05f), sfx.maxDistance);
        }
    }

    public string SaveObject()
    {
        return $"{saveable.ID}";
    }

    public void LoadObject(ref string[] val)
    {
        triggered = true;
        gameObject.SetActive(false);
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}

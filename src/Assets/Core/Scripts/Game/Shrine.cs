/*
 * An interactable shrine that can be used once while idle. The special type grants Divine Touch
 * plus 100 divine power; the spell type teaches the spell at index parameter. Either way it shows
 * a tutorial for the current character. Use then moves the shrine to used, which stops its audio,
 * sets spent ring and base frames, hides the spell circle and turns off its light; after that it
 * powers linked nodes and flags a save. SetParameter must run before Use, because it sets the
 * spell index and label, and only the used state is saved.
 */
using UnityEngine;

public class Shrine : Interactable, ISaveable
{
    public enum Type
    {
        special, spell
    }

    private enum State
    {
        idle, sequence, used
    }

    [SerializeField] private Type type = Type.special;

    [Header("Local Refs")]
    [SerializeField] private MeshTextureAtlas atlasCircle;
    [SerializeField] private MeshTextureAtlas atlasBase;
    [SerializeField] private MeshAtlasAnimation meshAnimatorCircle;
    [SerializeField] private AudioSource audioSource;

    [Header("Settings")]
    [SerializeField] private int defaultRingFrame = 1;
    [SerializeField] private int defaultBaseFrame;
    [SerializeField] private int baseOnDisableFrame = 6;
    [SerializeField] private int ringOnDisableFrame = 5;

    [Header("Audio")]
    [SerializeField] private AudioClip soundActivate;

    private int parameter = 0;
    private State state = State.idle;
    private Saveable saveable = new Saveable();

    private void Start()
    {
        
    }

    internal override bool CanShowActionLabel()
    {
        return state == State.idle;
    }

    public override bool Use(Creature creature)
    {
        if(state != State.idle)
        {
            return false;
        }
        // Tutorials come from the current character's info, while the label in SetParameter reads
        // spell names from character 0.
        CharacterInfo info = Game.Defines.GetCharacterInfo((int)LiveData.CurrentCharacterType);
        if (type == Type.special)
        {
            Level.Player1.Inventory.LearnDivineTouch();
            Level.Player1.Inventory.AddDivinePower(100);
            SoundPlayer.PlaySound(soundActivate);
            Hud.ShowDivineMeter(true);
            TutorialScreen.Show(info.ultimateAbility);
            Notification.Show("Divine Touch knowledge consumed", Notification.Type.bonus, 3f);
        }
        else
        {
            // parameter must be a valid index into the current character's spells list.
            TutorialScreen.Show(info.spells[parameter]);
            SoundPlayer.PlaySound(soundActivate);
            Hud.ShowSpell(parameter, true);
            Level.Player1.LearnSpell(parameter);
        }

        SetState(State.used);
        ActivatePowerNodes();
        SaveGame.FlagSaveable(this);
        return true;
    }

    private void SetState(State newState)
    {
        state = newState;
        switch (state)
        {
            case State.used:
                {
                    audioSource.Stop();
                    if (atlasCircle)
                        atlasCircle.SetTextureFrame(5);
                    if (atlasBase)
                        atlasBase.SetTextureFrame(6);
                    if (type == Type.spell && meshAnimatorCircle)
                        meshAnimatorCircle.gameObject.SetActive(false);
                    GetComponent<RetroLight>().Disable();
                }
                break;
        }
    }

    public void SetParameter(int param)
    {
        parameter = param;
        atlasBase.SetTextureFrame(defaultBaseFrame);
        if (type == Type.spell)
        {
            // The label is built here only, so changing type after SetParameter leaves the old
            // text in place.
            interactKeyword = "Learn spell of  <color=#FFBB00>" + Game.Defines.characters[0].spells[param].displayName + "</color>";
        }
        else if(type == Type.special)
        {
            interactKeyword = "Learn the gift of  <color=#FFBB00>Divine Touch</color>";
        }
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + (state == State.used ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        // Loading restores the spent visuals only; no spell or power is granted again and linked
        // nodes are not powered again.
        if(val[1] == "1")
        {
            SetState(State.used);
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}

/*
 * Lever that turns its linked power nodes on or off, shows frameOn or frameOff on its texture
 * atlas, and plays a matching sound. Without multiUse, it works once. An optional light assist
 * object is hidden while the switch counts as used. The saved state holds the activation and
 * enabled flags.
 */
using UnityEngine;

public class Switch : Interactable, ISaveable
{
    [Header("Switch")]
	[SerializeField] private bool multiUse = false;
	[SerializeField] private int frameOff = 0;
	[SerializeField] private int frameOn = 1;
	[SerializeField] private AudioClip soundOn;
	[SerializeField] private AudioClip soundOff;
	[SerializeField] private Transform lightAssist;
	
	[Header("Links")]
	[SerializeField] private MeshTextureAtlas textureAtlas;


	public  bool Used { get { return used; } }
	
	private Saveable saveable = new Saveable();
	private bool startActivated = false;
	private bool used = false;

	void Start () 
	{
		textureAtlas.SetTextureFrame(frameOff);
		if (startActivated)
		{
			// Set by SetOnByDefault before Start runs; the switch then starts used and activated,
			// and its on sound plays.
			SetUsed(true);
			Activate(true, true);
		}
	}
		
	internal override void OnPowerNodeReset()
	{
		used = false;
		textureAtlas.SetTextureFrame(frameOff);
		_activated = false;
	}

	void SetUsed(bool set)
	{
		used = set;
		if (lightAssist)
		{
			lightAssist.gameObject.SetActive(!used);
		}
	}
	public override bool Use(Creature creature)
	{
		if (!enabled)
			return false;
		if (used && !multiUse)
			return false;
		// Toggles the switch. Turning it on marks it used and turning it off clears used, so a
		// multiUse switch relights its assist each time it is switched off.
		SetUsed(!PowerNodeActivated);
		Activate(!PowerNodeActivated);

		SaveGame.FlagSaveable(this);
		return true;
    }

	public void SetOnByDefault()
	{
        startActivated = true;
    }

    public void Activate(bool activate, bool playEffect = true)
    {
        if (activate)
            ActivatePowerNodes();
        else
            DeactivatePowerNodes();
        // The frame is chosen from PowerNodeActivated after the change, not from the argument.
        textureAtlas.SetTextureFrame(PowerNodeActivated ? frameOn : frameOff);
        if (playEffect)
            SoundPlayer.PlaySoundOnPosition((PowerNodeActivated ? soundOn : soundOff), transform.position, 1, UnityEngine.Random.Range(0.9f, 1.1f), -1);

    }

	internal override bool CanShowActionLabel() 
	{
		if (!enabled)
			return false;

		return !used || multiUse;
	}

    public void Disable()
    {
		enabled = false;
    }

	internal void SetMultiUse()
	{
        multiUse = true;
    }

	public string SaveObject()
	{
        return saveable.ID + "=" + ActivatedString + "=" + (enabled ? "1" : "0");
    }

	public void LoadObject(ref string[] val)
	{
        // The format is ID=activated=enabled, so val[1] is the activation flag and val[2] is the
        // enabled flag.
        SetActivationState(val[1] == "1");
		enabled = val[2] == "1";

        // Used is derived from the loaded activation, so a single-use switch that was turned on
        // stays locked after a load.
        SetUsed(_activated);
        textureAtlas.SetTextureFrame(PowerNodeActivated ? frameOn : frameOff);
    }

	public Saveable GetSaveable()
	{
        return saveable;
    }
}

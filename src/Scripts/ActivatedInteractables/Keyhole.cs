/*
 * A locked switch that opens by spending one key of the configured type. Use refuses when the
 * switch is disabled, already used or the player has no such key. Otherwise it toggles the linked
 * power nodes, which sets the atlas frame and plays the on or off sound, and flags itself for
 * saving. The save line is the ID, the activation flag and the enabled flag joined by "=", and
 * LoadObject reads them back from indices 1 and 2.
 */
using UnityEngine;

public class Keyhole : Interactable, ISaveable
{
	[Header("Switch")]
	[SerializeField]
	private AudioClip soundOn;

	[SerializeField]
	private AudioClip soundOff;

	[SerializeField]
	private int frameOn = 1;

	[SerializeField]
	private int frameOff;

	[SerializeField]
	private PickupInfo keyInfo;

	[Header("Links")]
	[SerializeField]
	private MeshTextureAtlas textureAtlas;

	private bool startActivated;

	private bool used;

	private Saveable saveable = new Saveable();

	public bool Used => used;

	private void Start()
	{
		// The off frame is shown first; if SetOnByDefault ran before Start, the switch is then
		// marked used and turned on with sound.
		textureAtlas.SetTextureFrame(frameOff);
		if (startActivated)
		{
			used = true;
			Activate(activate: true, playEffect: true);
		}
	}

	public override bool Use(Creature creature)
	{
		if (!base.enabled)
		{
			return false;
		}
		if (used)
		{
			return false;
		}
		// TryToTakeKey both checks for a key and consumes it; when it fails, a warning naming the
		// key is shown.
		if (!Level.Player1.Inventory.TryToTakeKey(keyInfo.keyType))
		{
			Notification.Show("You need a <color=#FFBB00>" + ((keyInfo != null) ? keyInfo.DisplayName : ((object)keyInfo).ToString()) + "</color>!", Notification.Type.warning);
			return false;
		}
		// The HUD key icon is hidden only when this use left zero keys of this type.
		if (Level.Player1.Inventory.GetKeys(keyInfo.keyType) <= 0)
		{
			Level.Player1.hud.ShowKey(show: false, keyInfo.keyType);
		}
		// used is taken from the state before the toggle: nodes off means used becomes true and
		// they turn on; nodes already on means used stays false and they turn off.
		used = !PowerNodeActivated;
		Activate(!PowerNodeActivated);
		if (PowerNodesCount > 0)
		{
			_ = (GetPowerNode(0).transform.position - base.transform.position).magnitude;
		}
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
		{
			ActivatePowerNodes();
		}
		else
		{
			DeactivatePowerNodes();
		}
		// The frame follows PowerNodeActivated after the switch, not the activate argument.
		textureAtlas.SetTextureFrame(PowerNodeActivated ? frameOn : frameOff);
		if (playEffect)
		{
			SoundPlayer.PlaySoundOnPosition(PowerNodeActivated ? soundOn : soundOff, base.transform.position, 1f, Random.Range(0.9f, 1.1f));
		}
	}

	internal override bool CanShowActionLabel()
	{
		if (!base.enabled)
		{
			return false;
		}
		return !used;
	}

	public void Disable()
	{
		base.enabled = false;
	}

	public string SaveObject()
	{
		return saveable.ID + "=" + ActivatedString + "=" + (base.enabled ? "1" : "0");
	}

	public void LoadObject(ref string[] val)
	{
		SetActivationState(val[1] == "1");
		base.enabled = val[2] == "1";
		// used mirrors the loaded activation, so a keyhole that loads as activated cannot be used
		// again.
		used = _activated;
		textureAtlas.SetTextureFrame(PowerNodeActivated ? frameOn : frameOff);
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}
}

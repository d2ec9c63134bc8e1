/*
 * Represents one placed actor in the level editor. It holds three integer parameters, a difficulty
 * level, a text value, and links to the actors, enemies and pickups it targets. Setting a
 * parameter clamps it to the configured range and then pushes the value into type-specific visuals
 * and labels, such as mesh scale, materials, child rotation and label text. Targeting adds the
 * target to the matching list and creates a line connector from LevelEditor. For actor targets it
 * also records this actor in the target's targetedBy list, and removal undoes both steps.
 * GetTargetIds flattens the lists into string IDs.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using static Game;

public class EditorActor : EditorGameObject
{
	public ActorInfo info;
	public RangeInt parameterRange;
	/// <summary>
	/// SetParameter2 and ToggleParameter2 apply this range only when min is 0 or more, so the
	/// default of -1 leaves parameter2 unbounded.
	/// </summary>
	public RangeInt parameter2Range = new RangeInt(-1, -1); // Only use if limiting parameter2 range.
	public TextMeshPro labelDifficulty;

	public Transform mesh;
	public Material[] materialParam;
	public TextMeshPro label;
	public TextMeshPro label2;

	[SerializeField] private MeshTextureAtlas meshTextureAtlas;

	/// <summary>
	/// Free text value, written by SetTextValue and read through Message.
	/// </summary>
	private string val = "";

	// Parameters
	private int param1 = 0;
	private int param2 = 0;
	private int param3 = 0;
	/// <summary>
	/// ToggleDifficulty cycles this through enum values 0 to 3 and then wraps back to Easy.
	/// </summary>
	private Difficulty difficultyLevel = Difficulty.Easy;

	public override int EditorParam1 { get {	return param1; } }
	public override int EditorParam2 { get {	return param2; } }
	public override int EditorParam3 { get {	return param3; } }
	public Difficulty DifficultyLevel { get { return difficultyLevel; }}
	public string Message { 	get { return val; } }
	public int TargetedByCount { get {return targetedBy.Count; }}
	public int TargetsCount { get {	return targets.Count; }	}
	public int EnemyTargetsCount { get { return enemyTargets.Count; } }
	public int PickupTargetsCount { get { return pickupTargets.Count; } }


    //  Target relationship states:
    //////////////////////////////////////////////////////////////
    //     <Plate>          <Gate>
    //
    //  targetedBy: -                targets: x             [  - - x ]
    //  targetedBy: x                targets: -             [  x - - ]
    //  targetedBy: x                targets: x             [  * x x ]
    //  targetedBy: -                targets: -             [  - - - ]
    //
    //  targetedBy and targets combos are mutually inclusive (*).
    //  -Unlike reading order, read numbers vertically from top to bottom-
    //  *Combos only support one targetedBy and one target at the moment.

    //  List of Actor targeting this object.
    private List<EditorActor> targetedBy = new List<EditorActor>();
	//  List of Actor for this object to target.
	private List<EditorActor> targets = new List<EditorActor>();

	//  Line Connector List if we have one.
	private List<EditorLineConnector> lineConnectors = new List<EditorLineConnector>();

	//  List of Enemies targeted by this object(target for Summoner, etc).
    private List<EditorEnemy> enemyTargets = new List<EditorEnemy>();

    //  List of Pickups targeted by this object(target for StickerSpawner).
    private List<EditorPickup> pickupTargets = new List<EditorPickup>();
	//////////////////////////////////////////////////////////////

	public override LevelEditorDefines.EditorGameObjectType Type
	{
		get
		{
            return LevelEditorDefines.EditorGameObjectType.actors;
		}
	}

	public List<EditorActor> Targets { get { return targets; }}

	/// <summary>
	/// Id 0 maps to parameter 1 and id 1 maps to parameter 2. Any other id is ignored, so parameter
	/// 3 cannot be toggled or set through these overrides.
	/// </summary>
	public override void ToggleEditorParameter(int paramId)
	{
		if (paramId == 0)
		{
			ToggleParameter();
		}
		if (paramId == 1)
		{
			ToggleParameter2();
		}
	}

	public override void SetEditorParameter(int paramId, int param)
	{
		if (paramId == 0)
		{
			SetParameter1(param);
		}
		if (paramId == 1)
		{
			SetParameter2(param);
		}
	}

	/// <summary>
	/// Only actor targets are searched, not enemy or pickup targets. Find returns null when nothing
	/// matches, and the UnityEngine.Object bool conversion turns that into false.
	/// </summary>
	public bool ContainsTargetType(ActorType actorType)
	{
		return targets.Find(x=>x.info.type == actorType) ? true : false;
	}

	internal override float GetSelectorSize()
	{
		// Falls back to the base size when no ActorInfo is assigned.
		if (info != null)
            return info.editorSelectorSize;
		return base.GetSelectorSize();
	}

    // Used just for loading custom Actor target setups. Creates a need for "targetsToLoad" state with values between actual target setting.
    public void SetTargetIds(List<int> listOfTargetIds)
    {
        // The list is stored by reference as given, without resolving the IDs to actors.
        tids = listOfTargetIds;
    }

    /// <summary>
    /// Re-applies the current values so labels, visuals and the soundFx range are set up before the
    /// actor is first shown.
    /// </summary>
    void Start () 
	{
		SetParameter1(param1);
		SetParameter2(param2);
	}

	/// <summary>
	/// Detaches this actor from both directions of actor targeting, so no other actor keeps a
	/// reference or a connector to it. Enemy and pickup targets are left in place.
	/// </summary>
	public void OnDelete()
    {
        //  If I am targeting anything, tell them I deleted myself.
        for (int i = 0; i < targets.Count; i--, i++)
        {
            RemoveTarget(targets[i]);
        }
        //  If I am being targeted, tell the object targeting me to remove me.
        for (int i = 0; i < targetedBy.Count; i--, i++)
        {
            targetedBy[i].RemoveTarget(this);
        }
    }

	/// <summary>
	/// Returns null rather than an empty list when there is nothing to save. pickupSticker actors
	/// write only pickup IDs. Every other type writes actor target IDs, then "-100", then enemy
	/// IDs. For example, actor targets A and B plus enemy E give A, B, -100, E.
	/// </summary>
	public List<string> GetTargetIds()
	{
		switch (info.type)
		{
			case ActorType.pickupSticker:
				if (pickupTargets.Count == 0) return null;
				var result = new List<string>();
				foreach (var each in pickupTargets) result.Add(each.UniqueId);
				return result;
		}
		
		if (targets.Count == 0 && enemyTargets.Count == 0) return null;
		var combination = new List<string>();
		// Include target IDs as well.
		foreach (var each in targets) combination.Add(each.UniqueId);
		// The "-100" entry separates actor IDs from enemy IDs. It is written even when one of the
		// two groups is empty.
		combination.Add("-100");
		foreach (var each in enemyTargets) combination.Add(each.UniqueId);
		return combination;
	}

	/// <summary>
	/// Duplicate targets are ignored. The back-reference added to the target's targetedBy list is
	/// what OnDelete and RemoveTarget rely on to clean up both sides.
	/// </summary>
	public void SetTarget(EditorActor target)
	{
		if(targets.Contains(target)) return;
		
		targets.Add(target);

        // Each link gets its own connector from this transform to the target's transform.
        // RemoveTarget later finds the connector again by that target transform.
        var epc = LevelEditor.GetLineConnector();
        epc.Setup(transform, target.transform);
        lineConnectors.Add(epc);

        target.targetedBy.Add(this);
	}

	/// <summary>
	/// Enemies keep no back-reference, so only this actor's lists change.
	/// </summary>
	public void SetTarget (EditorEnemy target)
	{
        if(enemyTargets.Contains(target)) return;
        enemyTargets.Add(target);

        var emc = LevelEditor.GetLineConnector();
        emc.Setup(transform, target.transform);
        lineConnectors.Add(emc);
    }

    /// <summary>
    /// Pickup targets are the list GetTargetIds writes for pickupSticker actors.
    /// </summary>
    public void SetTarget(EditorPickup target)
    {
        if (pickupTargets.Contains(target)) return;

        pickupTargets.Add(target);

        var emc = LevelEditor.GetLineConnector();
        emc.Setup(transform, target.transform);
        lineConnectors.Add(emc);
    }

    /// <summary>
    /// Does nothing for an actor that is not a current target. Otherwise it destroys the first
    /// connector ending at the target's transform, then unlinks both directions.
    /// </summary>
    public void RemoveTarget(EditorActor target)
	{
        if (!targets.Contains(target)) return;

		for (int i = 0; i < lineConnectors.Count; i++)
        {
            var lc = lineConnectors[i];
            if (lc.IsTarget(target.transform))
            {
                lineConnectors.Remove(lc);

                Destroy(lc.gameObject);
                lineConnectors.Remove(lc);
                break;
            }
        }

        target.targetedBy.Remove(this);
        targets.Remove(target);
	}

	public void RemoveTarget (EditorEnemy target)
	{
        if (!enemyTargets.Contains(target)) return;

        for (int i = 0; i < lineConnectors.Count; i++)
        {
            var lc = lineConnectors[i];
            if (lc.IsTarget(target.transform))
            {
                Destroy(lc.gameObject);
                lineConnectors.Remove(lc);
                break;
            }
        }
        enemyTargets.Remove(target);
    }

    public void RemoveTarget(EditorPickup target)
    {
        if (!pickupTargets.Contains(target)) return;

        for (int i = 0; i < lineConnectors.Count; i++)
        {
            var lc = lineConnectors[i];
            if (lc.IsTarget(target.transform))
            {
                Destroy(lc.gameObject);
                lineConnectors.Remove(lc);
                break;
            }
        }

        pickupTargets.Remove(target);
    }

    /// <summary>
    /// For soundFx actors, a min of -1 marks an uninitialised range. The range is then set to every
    /// index of soundFx (subtype 0) or soundFxSource (other subtypes). The value is then clamped,
    /// so 7 with a range of 0..3 becomes 3.
    /// </summary>
    public void SetParameter1(int parameter1)
	{
		if (info.type == ActorType.soundFx)
		{
			if (parameterRange.min == -1)	// Initialize range if not yet
			{
                if (info.subtype == 0)
                {
                    parameterRange = new RangeInt(0, Sounds.soundFx.Length - 1);
                }
                else
                {
                    parameterRange = new RangeInt(0, Sounds.soundFxSource.Length - 1);
                }
			}
		}
		param1 = Mathf.Clamp(parameter1, parameterRange.min, parameterRange.max);
		
		if (info.type == ActorType.lightBeam)
		{
			// Values above 0 select the second material; 0 or less selects the first.
			GetComponentInChildren<LineRenderer>().material = param1 > 0 ? materialParam[1] : materialParam[0];
		}

		if (info.type == ActorType.hauntedPainting)
		{
			// Lowers the first child by one unit per step from a height of 0.5, so param1 2 gives
			// y -1.5. z is kept fixed.
			var offset = Vector3.up * 0.5f + Vector3.down * 1.0f * param1;
			offset.z = -0.489f;
			transform.GetChild(0).transform.localPosition = offset;
		}

		if (info.type == ActorType.visualEffect)
		{
			// Frames are offset by 24, so param1 0 shows frame 24.
			meshTextureAtlas.SetTextureFrame(24 + param1);
		}

		if (info.type == ActorType.musicControl)
		{
			label.text = "Layer " + (param1 + 1);
		}

		if (info.type == ActorType.levelEnd)
		{
			label2.gameObject.SetActive(param1 > 0);
		}

		if (info.type == ActorType.wallTower)
		{
			label.text = "Speed: " + (param1 + 1);
		}

		if (info.type == ActorType.loreScroll)
		{
			label.text = "" + param1;
		}

		if (info.type == ActorType.shootableSwitch)
		{
			var switchBody = transform.GetChild(0);
			var angles = switchBody.localEulerAngles;
			// Values other than 0, 1 and 2 keep the current x angle.
			if (param1 == 0) angles.x = 0f;
			if (param1 == 1) angles.x = 90f;
			if (param1 == 2) angles.x = -90f;
			switchBody.localRotation = Quaternion.Euler(angles);
		}

		UpdateLabel();
		UpdateVisuals();
	}

	/// <summary>
	/// Stores the raw value unless the range is active, in which case it clamps. Only label2 is
	/// refreshed, not the visuals.
	/// </summary>
	public void SetParameter2(int parameter2)
	{
		param2 = parameter2;

		if (parameter2Range.min >= 0) // Range active
		{
			param2 = Mathf.Clamp(parameter2, parameter2Range.min, parameter2Range.max);
		}
		UpdateLabel2();
	}

	public void SetParameter3(int parameter3)
	{
		param3 = parameter3;
	}

	/// <summary>
	/// Steps param1 and wraps to the minimum past the maximum, so range 0..2 cycles 0, 1, 2, 0.
	/// SetParameter1 then clamps and redraws.
	/// </summary>
	public void ToggleParameter()
	{
		param1++;
		if (param1 > parameterRange.max)
		{
			param1 = parameterRange.min;
		}

        SetParameter1(param1);
    }

	/// <summary>
	/// Without an active range, each toggle keeps raising param2 with no wrap.
	/// </summary>
	public void ToggleParameter2()
	{
		param2++;

		if (parameter2Range.min >= 0) // Range active
		{
			if (param2 > parameter2Range.max)
			{
				param2 = parameter2Range.min;
			}
		}
		SetParameter2(param2);
    }

	/// <summary>
	/// Only trigger volumes are resized. Values up to 2 stretch x only, and larger values grow x
	/// and z together: param1 2 gives 3x1x1 and param1 4 gives 3x1x3. Height always stays 1.
	/// </summary>
	void UpdateVisuals()
	{
		if (info.type == ActorType.playerTrigger || info.type == ActorType.ambientTrigger)
		{
			var scale = Vector3.one;
			if (param1 <= 2)
			{
				scale += Vector3.right * param1;
			}
			else
			{
				scale += Vector3.one * (param1 - 2);
			}
			scale.y = 1f;

			// The mesh is shrunk by 0.02 per axis and shifted by half its extra size, so it grows
			// away from its starting corner rather than around its centre.
			mesh.transform.localScale = scale - Vector3.one * 0.02f;
			mesh.transform.localPosition = new Vector3((scale.x - 1f) * 0.5f, 0.5f, (scale.z - 1) * 0.5f);
		}
	}

	void UpdateLabel() 
	{
		// Actors without a label skip every label update.
		if(label == null) return;
		if (info.type == ActorType.delay)
		{	
			// Quarter-second steps, so param1 3 shows "0.75s".
			label.text = param1 * 0.25f + "s";
		}
		if (info.type == ActorType.bossRelay)
		{
			label.text = param1.ToString();
		}
		if (info.type == ActorType.teleport)
		{
			label.gameObject.SetActive(param1 == 1);
		}
		if (info.type == ActorType.scrollingPart)
		{
			label.text = "Width: "  + (param1 + 1);
		}

		if (info.type == ActorType.lightSource)
		{
			label.text = (param1 + 1).ToString();
		}
		if (info.type == ActorType.combination)
		{
			label.gameObject.SetActive(param1 == 1);
		}
		if (info.type == ActorType.relay)
		{
			label.gameObject.SetActive(param1 == 1);
		}
		if (info.type == ActorType.soundFx)
		{
            if (info.subtype == 0)
			{
				label.text = Sounds.GetSoundFx(param1).displayName;
			}
			else
			{
				label.text = Sounds.GetSoundFxSource(param1).displayName;
			}
		}
		if (info.type == ActorType.passage)
		{
			label.text = "Passage";
			if (param1 == 1) 
			{
				label.text += "\n<color=#FBCD46>Up</color>";
			}
			if (param1 == 2) 
			{
				label.text += "\n<color=#FBCD46>Down</color>";
			}
		}
		if (info.type == ActorType.shrine)
		{
			label.text = "Spell " + (param1 + 1);
		}
		if (info.type == ActorType.turret)
		{
            // Half-second steps offset by one, so param1 0 shows "0.5s".
            label.text = ((param1 + 1) * 0.5f).ToString("0.0") + "s";
		}
		if (info.type == ActorType.spikes)
		{
            label.text = (param1 * 0.5f).ToString("0.0") + "s";
		}
        if (info.type == ActorType.triggerSwitch || info.type == ActorType.enemyRiser)
        {
            label.enabled = param1 == 1;
        }
		if (info.type == ActorType.boulderSpawner)
		{
			label.text = "Delay: " + (param1 * 0.5f) + "s";
		}
		if (info.type == ActorType.wallOpener || info.type == ActorType.wallRiser || info.type == ActorType.wallMover || info.type == ActorType.liquidRiser)
		{
			label.text = (param1 + 1).ToString();
		}
		if (info.type == ActorType.earthquake)
		{
			label.text = (param1 + 1).ToString();
		}
		if (info.type == ActorType.invisibleWall)
		{
			label.gameObject.SetActive(param1 > 0);
		}
    }

    private void UpdateLabel2()
	{
		// Actors without a second label skip every label2 update.
		if(label2 == null) return;

		if (info.type == ActorType.turret)
		{
			label2.text = (param2 * 0.5f).ToString("0.0") + "s";
		}
		if (info.type == ActorType.spikes)
		{
			label2.text = (0.5f + param2 * 0.5f) + "x";
		}
		if (info.type == ActorType.wallOpener || info.type == ActorType.wallRiser || info.type == ActorType.wallMover || info.type == ActorType.liquidRiser)
		{
			label2.text = (param2 + 1) + "x";
			// Step 5 shows "INST" in place of "6x".
			if (param2 == 5) label2.text = "INST";
		}
		if (info.type == ActorType.earthquake)
		{
			label2.text = ((param2 + 1) * 0.5f) + "s";
		}
        if (info.type == ActorType.triggerSwitch)
        {
			label2.gameObject.SetActive(param2 == 1);
		}
		if (info.type == ActorType.wallTower)
		{
			label2.text = "Height: " + (param2 + 1);
		}
		if (info.type == ActorType.boulderSpawner)
		{
			// Two-second steps offset by one, so param2 0 shows "Int: 2s".
			label2.text = "Int: " + ((param2 + 1) * 2) + "s";
		}
    }

	void UpdateLabel3()
	{
		
	}
	
	/// <summary>
	/// The empty private setters discard assignments; values change only through the SetParameter
	/// methods.
	/// </summary>
	public int Parameter1 {
		get => param1;
		private set { }
	}

	public int Parameter2 {
		get => param2;
		private set { }
	}

	public int Parameter3 {
		get => param3;
		private set { }
	}

	internal void SetTextValue(string text)
	{
		val = text;
	}

	/// <summary>
	/// Steps to the next enum value and wraps to Easy once the numeric value reaches 4.
	/// </summary>
	public void ToggleDifficulty()
	{
		difficultyLevel += 1;
		if ((int)difficultyLevel >= 4) difficultyLevel = Difficulty.Easy;
		SetDifficulty(difficultyLevel);
    }

	public void SetDifficulty(Difficulty newDifficulty)
	{
		difficultyLevel = newDifficulty;
		if(labelDifficulty)
        {
            // Shows the name with a one-based number, so value 1 shows "Name (2)". colorDifficulty
            // needs an entry for each value used as an index. The label is hidden for Easy.
            string diff = difficultyLevel.ToString() + " (" + ((int)difficultyLevel + 1) + ")";
            labelDifficulty.text = diff;
            labelDifficulty.color = Defines.colorDifficulty[(int)difficultyLevel];
			labelDifficulty.gameObject.SetActive(newDifficulty != Difficulty.Easy);
        }
	}

    /// <summary>
    /// Used just for loading custom Actor target setups. Probably a bad idea. Requires knowledge of the setup hence the coupling.
    /// </summary>
    private List<int> tids;
}

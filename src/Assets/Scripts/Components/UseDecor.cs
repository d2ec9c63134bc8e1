/*
 * Interactable drained in stages. Each use heals by the current stage's healAmount, advances uses,
 * and shows that stage's mesh frame. After the last stage, the collider is disabled, the label is
 * hidden and an optional achievement is granted. The uses count is the only saved value.
 */
using UnityEngine;

public class UseDecor : Interactable, ISaveable
{
    [System.Serializable]
    public class StageInfo
    {
        public int meshFrame = 0;
        public int healAmount = 10;
    }


    [Header("Use Decor Specifics")]
	[SerializeField] private Collider useCollider;
	[SerializeField] private StageInfo[] stages;
	[SerializeField] private Color blinkColor = Color.white;
	[SerializeField] private bool blinkOnUse = true;
	[SerializeField] private MeshTextureAtlas meshAtlas;
	[SerializeField] private AudioClip useSound;
    [SerializeField] private string achievementOnEmpty = "";

    private Saveable saveable = new Saveable();
	private int uses;
	
    public override bool Use(Creature creature)
	{
		// Uses counts the stages already consumed and indexes the next one, so nothing happens
		// once all stages are spent.
		if (uses >= stages.Length)
			return false;

		int healAmount = stages[uses].healAmount;
		// At full health, a healing stage is not consumed; returning true still treats the use as
		// handled.
		if (stages[uses].healAmount > 0 && creature.FullHealth)
		{
            Notification.Show("Health is full", Notification.Type.warning);
            return true;
		}
		
		if (blinkOnUse)
		{
			creature.GetFader().Blink(blinkColor,false);
			// The log line is written only when blinkOnUse is set.
			GameLog.Log("You drank some water from the well (+" + healAmount + "HP)");
		}
		creature.Heal(stages[uses].healAmount, false);
		if (useSound)
			SoundPlayer.PlaySound(useSound, SoundPlayer.SoundChannelType.general,  1);

		uses++;
		
		UpdateVisuals();
        if (uses >= stages.Length && string.IsNullOrEmpty(achievementOnEmpty) == false)
        {
			ZENVOTRO.Achievements.AchieveSafe(achievementOnEmpty);
        }

		SaveGame.FlagSaveable(this);
		return true;
    }

	private void UpdateVisuals()
	{
		if (meshAtlas)
		{
            // Shows the frame of the stage just consumed; for example, after the first use, uses
            // is 1 and stages[0].meshFrame is used.
            int step = uses - 1;
            meshAtlas.SetTextureFrame(stages[step].meshFrame);
        }

		if (uses >= stages.Length)
		{
            useCollider.enabled = false;
        }
    }

	internal override bool CanShowActionLabel() 
	{
		return uses < stages.Length;
	}

	public string SaveObject()
	{
		return saveable.ID + "=" + uses;
	}
	
	public void LoadObject(ref string[] val)
	{
		// The saved count restores the frame and collider state, and the object is flagged again
		// so it stays in the save.
		uses = int.Parse(val[1]);
		UpdateVisuals();
		SaveGame.FlagSaveable(this);
	}

	public Saveable GetSaveable()
	{
		return saveable;
	}
}

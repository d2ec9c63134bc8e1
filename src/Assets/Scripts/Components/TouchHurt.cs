/*
 * Interactable that, on use, burns the creature for a fixed damage from this object's position,
 * plays a sound, grants an achievement, and never shows an action label.
 */
using UnityEngine;

public class TouchHurt : Interactable
{
	[Header("Touch Hurt Specifics")]
	[SerializeField] private BoxCollider entranceCollider;
	[SerializeField] private int damage = 2;
	[SerializeField] private AudioClip hurtSound;
		
	public override bool Use(Creature creature)
	{
		// Every use deals the same damage; nothing here limits how often it can apply.
		creature.Damage(damage, transform.position, ElementalEffect.burn);
        SoundPlayer.PlaySound(hurtSound, SoundPlayer.SoundChannelType.general,  1);
        ZENVOTRO.Achievements.AchieveSafe("hot");
        return true;
    }

	internal override bool CanShowActionLabel()
	{
		return false;
	}
}

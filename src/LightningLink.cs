/*
 * Draws a jagged electric line through a group of creatures and damages them on a fixed beat.
 * Setup copies the targets and sizes the LineRenderer with one point per target and one midpoint
 * per pair, each with a random jitter offset. Update rebuilds the points every frame from the
 * targets' current positions, rerolls the jitter periodically, and runs a damage tick every
 * damageInterval seconds. The third tick hits harder, plays the final sound and deactivates the
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightningLink : MonoBehaviour
{
	[SerializeField] private float damageInterval = .3f;
	[SerializeField] private float animOffset = .2f;
	private List<Creature> targets = new List<Creature>();
	private List<Vector3> offsets = new List<Vector3>();
	private List<int> targetIndices = new List<int>();

	[SerializeField] private LineRenderer line;

	[SerializeField] private float animSpeed = 10;

	[SerializeField] private AudioClip soundTickLight;
	[SerializeField] private AudioClip soundTickFinal;

	public void Setup(List<Creature> targetList)
	{
		// Even indices hold targets and odd indices the midpoints between them, so 3 targets give
		// 5 points.
		line.positionCount = targetList.Count * 2 - 1;
		int i = 0;
		foreach (var target in targetList)
		{
			targets.Add(target);
			i++;
		}
		
		for (int k = 0; k < line.positionCount; k++)
		{
			offsets.Add(GameUtil.RandomPositionInRange(Vector3.zero, 0, animOffset));
		}
		RandomizePos();
	}
	
	private float animTimer;
	
	private void RandomizePos()
	{
		int i = 0;
		foreach (var target in targets)
		{
			line.SetPosition(i * 2, target.transform.position + Vector3.up * .3f + offsets[i]);
			i++;
		}
		
		for (int k = 1; k < line.positionCount; k += 2)
		{
			var p = (line.GetPosition(k - 1) + line.GetPosition(k + 1)) / 2f;
			p += offsets[k];
			line.SetPosition(k, p);
		}
	}

	private float damageTimer;
	private int ticks;

	private void Update()
	{
		// With animSpeed 10 the timer reaches 1 after 0.1 s, so the jitter is rerolled about ten
		// times a second.
		animTimer += Time.deltaTime * animSpeed;
		if (animTimer >= 1)
		{
			for (int k = 0; k < line.positionCount; k++)
			{
				offsets[k] = GameUtil.RandomPositionInRange(Vector3.zero, 0, animOffset);
			}
			animTimer = 0;
		}
		RandomizePos();

		damageTimer += Time.deltaTime;
		if (damageTimer >= damageInterval)
		{
			ticks++;
			damageTimer = 0;

			int targetCount = targets.Count;

			foreach (var target in targets)
			{
				if (!target.Alive)
					continue;
				// Damage scales with the full list count, dead targets included: with 3 targets
				// each living one takes 15, 15, then 30.
				if (ticks == 3) // last tick
				{
					target.Damage(targetCount * 10, Level.Player1.transform.position, ElementalEffect.electricity);
				}
				else
				{
					target.Damage(5 * targetCount, Level.Player1.transform.position, ElementalEffect.electricity);
				}
			}
			if (ticks == 3) // last tick
			{
				SoundPlayer.PlaySoundOnPosition(soundTickFinal, transform.position, pitch: 1, maxDistance: 10);
				gameObject.SetActive(false);
			}
			else
			{
				SoundPlayer.PlaySoundOnPosition(soundTickLight, transform.position, pitch: 1, maxDistance: 10);
			}
		}
	}
}

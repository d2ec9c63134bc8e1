/*
 * One-time secret. Using it flashes the player's screen in blinkColor and plays a random clip from
 * sounds. End finishes the level, blinks again, and fades out at speed 3. Once fully faded out, it
 * loads the main menu.
 */
using UnityEngine;
using System.Collections;

public class UltraSecret : Interactable
{
	[SerializeField] private AudioClip[] sounds;
	[SerializeField] private Color blinkColor;
	[SerializeField] private AudioSource audioSource;
	
	private bool used;
	
	internal override bool CanShowActionLabel()
	{
		return used == false;
	}
	
    void Start () 
	{
	
	}
		
	public override bool Use ()
	{
		// After the first use, it refuses further uses and its label is hidden.
		if (used)
			return false;
	
		Level.Player1.fader.Blink(blinkColor,false);
		used = true;
		
		// The integer Random.Range excludes its maximum, so the chosen index stays below
		// sounds.Length.
		audioSource.clip = sounds[Random.Range(0,sounds.Length)];
		audioSource.Play();
		
		return true;
	}
	
	IEnumerator End()
	{
		Level.FinishLevel(false, true);
		Level.Player1.fader.Blink(blinkColor,false);
		Level.Player1.fader.FadeOutWithSpeed(3,false);

		// Waits one frame at a time until the fade completes before changing game state.
		while(!Level.Player1.fader.IsOut())
			yield return null;
		
		GameStateManager.LoadGameState(GameState.Type.mainMenu, false);
	}
	
	void Update () 
	{
	}
}

/*
 * Moves a creature to a target transform behind a camera fade. Warp locks input and starts a fade
 * out. Update waits for the creature's fader to report it is out, then relocates the creature,
 * applies ambient, weather and music settings, and fades back in. When the fade in completes, it
 * notifies the creature and unlocks input. The phase field drives this sequence, and Warp ignores
 * requests while a phase is running. When a music clip is set, the camera's audio volume follows
 * the fade value in both phases. A creature without a fader is relocated at once with no fade.
 */
using UnityEngine;

/// <summary>
/// Per-destination settings. A weatherType of Null means the level header's weather is used, and
/// both fade speeds default to 1.
/// </summary>
public class TransitionData
{
    public Transform targetLocation;
	public AmbientData ambientData;
	public AudioClip musicToPlay;
    public AudioClip soundOnExit;
	public bool disableWeather;
	public bool disableAmbientSound;
	public WeatherType weatherType = WeatherType.Null;
    public float fadeInSpeed = 1;
    public float fadeOutSpeed = 1;
}

public class Transitioner : MonoBehaviour
{
	private enum TransitionPhase { none, goingOut, goingIn };
	
	private CameraFader fader;
	private Creature creature;
	private TransitionData transitionData;
	
	private TransitionPhase phase = TransitionPhase.none;

	public bool Transitioning { get { return phase != TransitionPhase.none; } }
	public TransitionData Data { get { return transitionData; } }

	void Start () 
	{

	}
	
	void Update () 
	{
        if (phase == TransitionPhase.goingOut)
        {
            // While fading out, the camera's music volume tracks the fade value, so the old track
            // fades with the picture.
            if (transitionData.musicToPlay != null)
            {
                Camera.main.GetComponent<AudioSource>().volume = fader.GetFadeValue();
            }
            // The creature is moved only once the screen is fully out, so the jump itself is never
            // seen.
            if (creature.GetFader().IsOut())
            {
                TransportCreature();
                // The fade in starts right after transport, and the phase switches to goingIn so
                // later frames watch fader.IsIn instead.
                fader.FadeInWithSpeed(transitionData.fadeInSpeed, false);
                SetPhase(TransitionPhase.goingIn);
                transitionData.ambientData.Use();

                // The music clip is swapped while the screen is dark, and its volume then rises
                // with the fade in the goingIn branch.
                if (transitionData.musicToPlay != null)
                {
                    Camera.main.GetComponent<AudioSource>().Stop();
                    Camera.main.GetComponent<AudioSource>().clip = transitionData.musicToPlay;
                    Camera.main.GetComponent<AudioSource>().Play();
                }
				
                var playerController = creature.GetComponent<PlayerController>();
                if (playerController)
                {
					playerController.weaponsAnimator.Play("weapon-show");
                }
            }
        }
        else if (phase == TransitionPhase.goingIn)
        {
			if (transitionData.musicToPlay != null)
			{
				Camera.main.GetComponent<AudioSource>().volume = fader.GetFadeValue();
			}
            // Once fully faded in, the creature is notified and input is released; clearing the
            // phase lets Warp accept the next request.
            if (fader.IsIn())
            {
                creature.OnTransitioned();
                creature.LockInput(false);
            	SetPhase(TransitionPhase.none);
			}
    	}
	}

	void TransportCreature()
	{
        // The creature lands 0.08 units above the target's position. The target's Euler angles are
        // both applied and passed to OnRotationSet.
        creature.transform.position = transitionData.targetLocation.position + Vector3.up * 0.08f;
        creature.transform.rotation = Quaternion.Euler(transitionData.targetLocation.eulerAngles);
		creature.OnRotationSet(transitionData.targetLocation.eulerAngles);

		WeatherManager.ShowWeather(!transitionData.disableWeather);
        SoundPlayer.FadeAmbient(!transitionData.disableAmbientSound);

		// When weather is enabled and weatherType was left at Null, the level header's weatherId
		// is cast to WeatherType and used instead.
		if (!transitionData.disableWeather)
		{
            var weather = transitionData.weatherType;
            if(weather == WeatherType.Null)
			    weather = (WeatherType)LevelLoader.header.weatherId;
            WeatherManager.SetMainWeather(weather);
		}
	}

	void SetPhase(TransitionPhase newPhase)
	{
		phase = newPhase;
	}

	/// <summary>
	/// Stores data without starting a transition; Teleport calls this so Data reflects the settings
	/// it applied.
	/// </summary>
	public void SetData(TransitionData data)
	{
		transitionData = data;
	}

	public void Warp(Creature warpingCreature, TransitionData data)
	{
		// Only one transition runs at a time, and calls made during a running phase are dropped.
		if (phase != TransitionPhase.none)
			return;
		
		fader = warpingCreature.GetFader();
		// With no fader there is nothing to wait on, so the creature is moved immediately. The
		// phase stays none and input is never locked.
		if(fader == null)
		{
			creature = warpingCreature;
			transitionData = data;
			TransportCreature();
			return;
		}
		
		SetPhase(TransitionPhase.goingOut);
		
		creature = warpingCreature;
		transitionData = data;
		creature.LockInput(true);
		fader.FadeOutWithSpeed(transitionData.fadeOutSpeed, false);
		// A player's weapons are hidden while fading out and shown again by the weapon-show
		// animation after transport.
		var playerController = warpingCreature.GetComponent<PlayerController>();
		if (playerController)
		{
            playerController.weapons.ShowWeapons(false, false);
        }
	}
}

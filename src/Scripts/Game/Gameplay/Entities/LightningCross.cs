/*
 * Runs a rotating cross of light beams that hurts the player standing in its arms. A state machine
 * drives it: Intro blinks the beams for introDuration, Extending waits for the first beam to reach
 * its target height, Active speeds up the rotation and deals damage for lifeTime, and Ending
 * disables the beams and hides the object after 1.5 seconds. During Active, FixedUpdate raycasts
 * along the arm directions to find whether the player is hit, and Update turns that result into
 * periodic damage. Stop lets other code skip straight to Ending.
 */
using UnityEngine;

public class LightningCross : MonoBehaviour {

	[Header("References")]
	[SerializeField]
	private LightBeam[] beams;
	[SerializeField]
	private Rotate rotator;
	[SerializeField]
	private AudioSource audioSource;
	[SerializeField]
	private AudioClip soundStart;

	[Header("Properties")]
	[SerializeField]
	private float speedAcceleration = 1;
	[SerializeField]
	private float maxRotationSpeed = 50;
	[SerializeField]
	private float lifeTime = 10;
	[SerializeField]
	private float introDuration = 2;
	[SerializeField]
	private float damageInterval = .1f;
	[SerializeField]
	private int damageAmountPerTick = 5;

	private enum State {
		None = -1,
		Intro,
		Extending,
		Active,
		Ending
	}
	private State state = State.None;


	private float life;
	private float damageTimer;
	private float timer;
	private float timerMinor;
	private PlayerController player;
	private Vector3 hitLocation = Vector3.zero;

	/// <summary>
	/// True while the beams extend and while they are fully out and damaging.
	/// </summary>
	public bool FullMotion { get { return state == State.Extending || state == State.Active; } }


	void Start() {
		SetState(State.Intro);

		SoundPlayer.PlaySoundOnPosition(soundStart, transform.position, .75f, maxDistance: 10);

		// The difficulty factor scales the top rotation speed once, at Start.
		maxRotationSpeed *= GameUtil.GetGameplayDifficultyFactor();

		int damage = GameUtil.AdjustDifficultyDamage(damageAmountPerTick);
		// Only a negative adjusted value is replaced; an adjusted value of zero is kept.
		if(damage < 0) {
			 damage = 1; // 1 damage at least
		}
		damageAmountPerTick = damage;
	}


	void Update() {
		if(state == State.Intro) {
			timer += Time.deltaTime;
			if(timer >= introDuration) {
				SetState(State.Extending);
				return;
			}
			timerMinor += Time.deltaTime;
			if(timerMinor >= .1f) {
				// All beams copy the inverted visibility of the first beam, so they blink together
				// every 0.1 seconds until the intro ends.
				bool show = beams[0].gameObject.activeSelf;
				for(int i = 0; i < beams.Length; i++) {
					beams[i].gameObject.SetActive(!show);
				}
				timerMinor = 0;
				return;
			}
		}
		else if(state == State.Extending) {
			if(beams[0].TargetHeightReached) {
				SetState(State.Active);
			}
			// The audio fades in with the first beam's extension, from silent to full volume at
			// full height.
			audioSource.volume = beams[0].HeightPercent;
		}
		else if(state == State.Active) {
			life += Time.deltaTime;
			if(life >= lifeTime) {
				Stop();
			}
			// The speed rises linearly over the lifetime: with StartSpeed 10, maxRotationSpeed 50
			// and life 5 of 10, the speed is 10 + 40 * 0.5 = 30.
			float factor = life / lifeTime;
			rotator.SetSpeed(rotator.StartSpeed + (maxRotationSpeed - rotator.StartSpeed) * factor);

			if(player) {
				// Damage ticks only while the latest FixedUpdate found the player on a beam.
				damageTimer += Time.deltaTime;
				if(damageTimer >= damageInterval) {
					player.Damage(damageAmountPerTick, transform.position, ElementalEffect.electricity);
					damageTimer = 0;
				}
			}
		}
		else if(state == State.Ending) {
			// Counts down the 1.5 seconds set when Ending was entered, then hides the object.
			timer -= Time.deltaTime;
			if(timer <= 0) {
				gameObject.SetActive(false);
			}
		}
	}
	void FixedUpdate() {
		if(state == State.Active) {
			// The player is cleared on every physics step and set again only when a ray hits, so
			// leaving the beams stops the damage.
			bool hadplayer = player != null;
			player = null;
			RaycastHit hit;
			Vector3 origin = transform.position + Vector3.up * .1f;
			// The rays are 20 units long, start 0.1 above the pivot and hit only the player layer;
			// the forward, back and right rays form an else chain, and the left ray is always
			// cast.
			if(Physics.Raycast(origin, transform.forward, out hit, 20f, (int)Game.Defines.layers.player)) {
				hitLocation = hit.point;
				player = Level.Player1;
			}
			else
				if(Physics.Raycast(origin, -transform.forward, out hit, 20f, (int)Game.Defines.layers.player)) {
					hitLocation = hit.point;
					player = Level.Player1;
				}
			else
					if(Physics.Raycast(origin, transform.right, out hit, 20f, (int)Game.Defines.layers.player)) {
				hitLocation = hit.point;
				player = Level.Player1;
			}
			if(Physics.Raycast(origin, -transform.right, out hit, 20f, (int)Game.Defines.layers.player)) {
				hitLocation = hit.point;
				player = Level.Player1;
			}

			if(!hadplayer && player != null) {
				// On first contact the next Update reaches the interval at once instead of waiting
				// a full damageInterval.
				damageTimer = damageInterval; // instant damage
			}
		}
	}

	private void SetState(State nextState) {
		state = nextState;
		// call sub-functions
		switch(state) {
			case State.Extending: {
				// The beams are shown first because the intro blinking may have left them hidden,
				// and then they are enabled.
				for(int i = 0; i < beams.Length; i++) {
					beams[i].gameObject.SetActive(true);
				}
				for(int i = 0; i < beams.Length; i++) {
					beams[i].EnableWithoutSaving();
				}


				break;
			}
			case State.Ending: {
				// Gives the beams 1.5 seconds to disable before Update deactivates the object.
				timer = 1.5f;
				for(int i = 0; i < beams.Length; i++) {
					beams[i].Disable();
				}
				break;
			}
		}
	}

	public void Stop() {
		SetState(State.Ending);
	}
}

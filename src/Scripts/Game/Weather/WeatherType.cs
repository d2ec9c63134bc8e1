/*
 * Switches weather particle effects on and off and drives rain drops and lightning flashes. The
 * current weather is static, and a flag array indexed by WeatherType records which effects are on;
 * SetMainWeather replaces the current type and ShowWeather hides or restores it. Each frame, rain
 * spawns pooled water drops near the camera, and storm weather runs a timer cycle that alternates
 * countdowns with flash animations written to the skybox, shader globals and fog. ForceStopEffects
 * resets the storm visuals and timers.
 */
using UnityEngine;

public class WeatherManager : MonoBehaviour {
	private static WeatherManager instance;

	[Header("Snow")]
	public ParticleSystem snowParticles;

	[Header("Rain Settings")]
	public ParticleSystem lightRainParticles;
	public ParticleSystem heavyRainParticles;
	public float rainDropsFrequency = 0.1f;
	public float rainDropsRange = 10f;

	public ParticleSystem forestParticles;
	public ParticleSystem leafParticles;
	public ParticleSystem ashParticles;
	public ParticleSystem dustParticles;
	public GameObject prefabWaterDrop;

	[Header("Storm")]
	public Material materialStormBackground; // sky
	public Material materialStormFront;
	public Material materialMask;
	public float stormHitSpeed = 5f;
	public float stormBackgroundHitSpeed = 3f;
	public AnimationCurve stormBcgAnimationCurve, stormAllAnimationCurve;
	public AudioClip stormLight, stormHard;
	public RangeFloat stormIntervalBackground = new RangeFloat(1f, 3f);
	public RangeFloat stormIntervalFront = new RangeFloat(3f, 8f);

	private float rainDropTimer;
	/// <summary>
	/// none means counting down, background is a sky-only flash, and all is a full flash that also
	/// changes the fog.
	/// </summary>
	private enum StormState { none, background, all }
	private StormState stormState = StormState.none;

	private float timerStormBcg;
	private float timerStormAll;
	/// <summary>
	/// Progress from 0 to 1 of the current flash, shared by both flash kinds.
	/// </summary>
	private float timerStormAnim;

    private static WeatherType currentWeather; // current weather state
	private static bool weatherOn; // whether weather effects are shown

	private bool Rain { get { return IsWeather(WeatherType.rain) || IsWeather(WeatherType.rainHeavy); } }
	/// <summary>
	/// Indexed by (int)WeatherType, so every weather value used must be below 11.
	/// </summary>
	private bool[] weather = new bool[11];
	private Color cameraStartClearColor = Color.white;

	void Awake() {
		instance = this;
	}
	void Start() {
		// The serialized sky material is replaced by the active skybox, so flashes animate the sky
		// actually shown.
		materialStormBackground = RenderSettings.skybox;
		if(materialStormFront) {
			materialStormFront.SetFloat("_StormValue", 0);
		}
		Shader.SetGlobalFloat("_StormValue", 0);
		if(materialStormBackground) {
			materialStormBackground.SetFloat("_Value", 0);
		}
		if(materialStormBackground) {
			materialStormBackground.SetFloat("_TintStrength", 1);
		}
		// Both countdowns start randomized, so the first flash waits for its interval.
		Storm_RandomizeAllTime();
		Storm_RandomizeBackgroundTime();
		currentWeather = WeatherType.none;
	}

	public static bool IsWeatherOn {
		get { return weatherOn; }
	}
	bool IsWeather(WeatherType type) {
		return weather[(int)type];
	}
	public static WeatherType Current {
		get { return currentWeather; }
	}
	public static void SetMainWeather(WeatherType weather) {
		// if this is our current weather, skip
		if(currentWeather == weather) { return; }
		// disable prev
		SetWeather(currentWeather, false);
		// apply new weather
		currentWeather = weather;
		SetWeather(weather, true);
		// Also turns the display back on after an earlier ShowWeather(false).
		weatherOn = true;
	}
	public static void SetWeather(WeatherType type, bool set) {
		instance.weather[(int)type] = set;
		if(type == WeatherType.snow) {
			instance.snowParticles.gameObject.SetActive(set);
		}
		if(type == WeatherType.rain) {
			instance.lightRainParticles.gameObject.SetActive(set);
		}
		if(type == WeatherType.rainHeavy) {
			instance.heavyRainParticles.gameObject.SetActive(set);
		}
		if(type == WeatherType.forest) {
			instance.forestParticles.gameObject.SetActive(set);
		}
		if(type == WeatherType.ash) {
			instance.ashParticles.gameObject.SetActive(set);
		}
		if(type == WeatherType.fall) {
			instance.leafParticles.gameObject.SetActive(set);
		}
		if(type == WeatherType.heavyStorm) {
			// heavyStorm is composite: it sets the rainHeavy and stormy flags, so the rain and
			// storm updates run for it.
			SetWeather(WeatherType.rainHeavy, set);
			SetWeather(WeatherType.stormy, set);
		}
		if(type == WeatherType.dust) {
			// Dust particles are optional and null-checked, unlike the other particle systems.
			if(instance.dustParticles) {
				instance.dustParticles.gameObject.SetActive(set);
			}
		}
	}
	public static void ShowWeather(bool show) {
		if(show == weatherOn) { return; }
		weatherOn = show;
		// Only the current type is toggled; which weather is current stays the same.
		SetWeather(currentWeather, weatherOn);
	}

	void Update() {
		if(Rain) {
			Update_Rain();
		}
		if(IsWeather(WeatherType.stormy)) {
			Update_Storm();
		}
		if(IsWeather(WeatherType.interiorStorm)) {
			Update_StormInterior(); // as storm, but a bit more subtle (interior version)
		}
	}

	void Update_StormInterior() {
		Update_Storm();
	}

	public static void Blink() {
		instance.timerStormAll = 0f;
	}
	void Update_Storm() {
		// K and L force an immediate full or background flash by zeroing the countdowns.
		if(Input.GetKeyDown(KeyCode.K)) {
			timerStormAll = 0f;
		}
		if(Input.GetKeyDown(KeyCode.L)) {
			timerStormBcg = 0f;
		}
	
		// The interior multiplier halves only the fog and color blend of a full flash, not the
		// shader values.
		float mul = IsWeather(WeatherType.interiorStorm) ? 0.5f : 1f;

		if(stormState == StormState.background) {
			// A flash lasts 1/speed seconds, e.g. about 0.33 seconds at speed 3; at the end the
			// state returns to none and the curve is evaluated at 0 for that frame.
			timerStormAnim += Time.deltaTime * stormBackgroundHitSpeed;
			if(timerStormAnim >= 1f) {
				timerStormAnim = 0f;
				stormState = StormState.none;
			}
			float v1 = stormBcgAnimationCurve.Evaluate(timerStormAnim);

			if(materialStormBackground) {
				materialStormBackground.SetFloat("_Value", v1);
			}

			if(materialStormBackground) {
				materialStormBackground.SetFloat("_TintStrength", 1 - v1);
			}

			Shader.SetGlobalFloat("_StormValue", v1);
			return;
		}
		if(stormState == StormState.all) {
			timerStormAnim += Time.deltaTime * stormHitSpeed;
			if(timerStormAnim >= 1f) {
				timerStormAnim = 0f;
				stormState = StormState.none;
			}
			float value = stormAllAnimationCurve.Evaluate(timerStormAnim);

			// Fog color moves from the ambient color toward white; with value 1 and an interior
			// multiplier of 0.5 it ends halfway.
			Color c1 = Color.Lerp(AmbientData.Current.ambientColor, Color.white, value * mul);

			float s1 = Mathf.Lerp(AmbientData.Current.viewDistance, 20f, value * mul);
			float s2 = Mathf.Lerp(AmbientData.Current.fogDensity, 0f, value * mul);
			
			// Start and end distances both get s1, which lerps from the ambient view distance
			// toward 20.
			RenderSettings.fogEndDistance = s1;
			RenderSettings.fogStartDistance = s1;
			RenderSettings.fogColor = c1;
			RenderSettings.fogDensity = s2;

			if(materialStormBackground) {
				materialStormBackground.SetFloat("_Value", value);
			}

			if(materialStormBackground) {
				materialStormBackground.SetFloat("_TintStrength", 1 - value);
			}

			Shader.SetGlobalFloat("_StormValue", value);
			return;
		}

		// The full-flash countdown is checked first; in a frame where it fires, the background
		// countdown does not advance.
		timerStormAll -= Time.deltaTime;
		if(timerStormAll <= 0) {
			stormState = StormState.all;
			Storm_RandomizeAllTime();
			// Thunder sounds only while the game state is the game itself.
			if(GameState.currentState.type == GameState.Type.game) {
				SoundPlayer.PlaySound(stormHard, 0.6f);
			}
			return;
		}
		timerStormBcg -= Time.deltaTime;
		if(timerStormBcg <= 0) {
			stormState = StormState.background;
			Storm_RandomizeBackgroundTime();
			if(GameState.currentState.type == GameState.Type.game) {
				SoundPlayer.PlaySound(stormLight, 0.6f);
			}
			return;
		}
	}

	void Storm_RandomizeBackgroundTime() {
		timerStormBcg = Random.Range(stormIntervalBackground.min, stormIntervalBackground.max);
		// Resetting the progress makes the next flash start at the beginning of its curve.
		timerStormAnim = 0;
	}
	void Storm_RandomizeAllTime() {
		timerStormAll = Random.Range(stormIntervalFront.min, stormIntervalFront.max);
		timerStormAnim = 0;
	}

	void Update_Rain() {
		PlayerController player = Level.GetPlayer(0);

		rainDropTimer += Time.deltaTime;
		if(rainDropTimer > rainDropsFrequency) {
			Vector3 origin = Camera.main.transform.position; // by camera
			// The origin takes the camera's x and z but the player's height.
			origin.y = player.transform.position.y; // set at player height level

			Vector3 shift = Camera.main.transform.forward * 4f; // add some shift, so we'll spawn drops more forward
			// With forward (0.6, -0.5, 0.6), zeroing x and normalizing gives about (0, -0.64,
			// 0.77), which is then scaled by 4 below; its y is later overwritten.
			shift.x = 0;
			shift.Normalize();

			Vector3 random = GameUtil.RandomPositionInRange(origin, rainDropsRange, rainDropsRange) + (shift * 4f);
			random.y = player.transform.position.y; // keep height

			// check if we are in a chunk
			rainDropTimer = 0;

			RaycastHit hit;
			// The ray runs from 8 units above down 9 units, so a drop spawns only over solid
			// ground from 1 below to 8 above player height.
			Physics.Raycast(random + Vector3.up * 8f, Vector3.down, out hit, 9f, (int)Game.Defines.layers.solidCollision);
			if(hit.collider) {
				random.y = player.transform.position.y;
				ObjectsPool.GetPooledObject(prefabWaterDrop, random);
			}
		}
	}

	public static void ForceStopEffects() {
		// Returns without doing anything when no manager exists.
		if(instance == null) { return; }
		if(instance.materialStormFront) {
			instance.materialStormFront.SetFloat("_StormValue", 0);
		}
		if(instance.materialStormBackground) {
			instance.materialStormBackground.SetFloat("_Value", 0);
		}
		if(instance.materialStormBackground) {
			instance.materialStormBackground.SetFloat("_TintStrength", 1);
		}
		Shader.SetGlobalFloat("_StormValue", 0);
		instance.stormState = StormState.none;
		instance.timerStormBcg = 0;
		// With both countdowns at zero and storm weather still on, the next Update_Storm starts a
		// full flash at once.
		instance.timerStormAll = 0;
		instance.timerStormAnim = 0;
	}
}

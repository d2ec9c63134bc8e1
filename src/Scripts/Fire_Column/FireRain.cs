/*
 * A falling fire projectile. Start picks a random fall speed and drop height. Update moves the
 * projectile child down in local space. Either a 0.25-unit downward raycast against objects or
 * walls in FixedUpdate, or a local height below 0.1, triggers OnHit. OnHit hides the projectile,
 * shows the explosion, shakes the camera, plays the hit sound, spawns particles and turns on area
 * damage. It then disables this behaviour, which stops both update loops from calling OnHit again,
 * and destroys the object two seconds later.
 */
using UnityEngine;

public class FireRain : MonoBehaviour
{
	[SerializeField]
	private Transform projectile;

	[SerializeField]
	private Transform explosion;

	[SerializeField]
	private ShakeInfo shakeInfo;

	[SerializeField]
	private RangeFloat startHeight = new RangeFloat(8f, 12f);

	[SerializeField]
	private RangeFloat speed = new RangeFloat(10f, 15f);

	[SerializeField]
	private AudioClip hitSound;

	[SerializeField]
	private ParticleSpawnInfo particles;

	[SerializeField]
	private ParticleSystem ps;

	[SerializeField]
	private AreaDamage areaDamage;

	[SerializeField]
	private SphereCollider areaTrigger;

	private float fallSpeed = 10f;

	private void Start()
	{
		fallSpeed = speed.Random;
		projectile.localPosition = Vector3.up * startHeight.Random;
	}

	private void FixedUpdate()
	{
		if (Physics.Raycast(projectile.transform.position, Vector3.down, 0.25f, (int)Game.Defines.layers.objects) || Physics.Raycast(projectile.transform.position, Vector3.down, 0.25f, (int)Game.Defines.layers.wall))
		{
			OnHit();
		}
	}

	private void OnHit()
	{
		Vector3 localPosition = projectile.localPosition;
		// Local height is snapped to the nearest whole number, for example 0.08 becomes 0, and the
		// impact point sits 0.5 above that.
		localPosition.y = Mathf.Round(localPosition.y);
		projectile.localPosition = localPosition;
		Vector3 impactPoint = projectile.transform.position + Vector3.up * 0.5f;
		projectile.gameObject.SetActive(value: false);
		explosion.gameObject.SetActive(value: true);
		explosion.transform.position = impactPoint;
		CameraShake.Shake(shakeInfo, GameUtil.GetShakeFactor(base.transform.position, Level.Player1.transform.position));
		SoundPlayer.PlaySoundOnPosition(hitSound, impactPoint, 0.7f, Random.Range(0.9f, 1.1f));
		base.enabled = false;
		// The count is drawn once, and each loop pass spawns a single particle 0.05 above the
		// impact point with the same spread vector.
		int amount = particles.amount.Random;
		// StopEmitting halts new emission but lets particles already alive finish.
		ps.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
		for (int i = 0; i < amount; i++)
		{
			GameUtil.SpawnParticles(particles.Particle, 1, impactPoint + Vector3.up * 0.05f, new Vector3(0.25f, 0.25f, 0.125f));
		}
		areaDamage.enabled = true;
		areaTrigger.enabled = true;
		// The extra damage area is placed 0.5 below the impact point, which is the snapped
		// projectile position, with 15 damage and the trigger's radius.
		Object.Instantiate(Game.Defines.areaOfDamagePrefab, impactPoint + Vector3.down * 0.5f, Quaternion.identity).GetComponent<AreaDamage>().Setup(15, areaTrigger.radius);
		Object.Destroy(base.gameObject, 2f);
	}

	private void Update()
	{
		// Units per second; for example, speed 12 from height 10 reaches 0.1 in about 0.83 s.
		projectile.localPosition += Vector3.down * fallSpeed * Time.deltaTime;
		if (projectile.localPosition.y < 0.1f)
		{
			OnHit();
		}
	}

	public void OnFireEnd()
	{
		Object.Destroy(base.gameObject);
	}
}

/*
 * Moves a whirlwind at a random speed in a straight horizontal line, bouncing off solid geometry,
 * and grows in, then shrinks out and destroys itself. Start picks a random direction, which
 * SetDirection can replace, and starts at half scale. FixedUpdate handles movement and Update
 * handles scale and lifetime.
 */
using UnityEngine;

public class Whirlwind : MonoBehaviour {
	[SerializeField]
	private RangeFloat speed = new RangeFloat(1,2);
	[SerializeField]
	private float lifeTime = 5;
	private float _speed = 1;
	private Vector3 direction;
	private float time;

	void Start() {
		direction = GameUtil.RandomDirecton();
		_speed = speed.Random;
		transform.localScale = Vector3.one * .5f;
	}

	public void SetDirection(Vector3 dir) {
		direction = dir;
	}

	void FixedUpdate() {
		RaycastHit hit;
		// A short 0.2-unit ray just ahead detects walls; the reflected direction has y zeroed so
		// the whirlwind stays on the ground plane.
		if(Physics.Raycast(transform.position + Vector3.up * .2f, direction, out hit, .2f, (int)Game.Defines.layers.solidCollision)) {
			direction = Vector3.Reflect(direction, hit.normal);
			direction.y = 0;
		}

		Vector3 move = direction * _speed * Time.deltaTime;
		transform.position += move;
	}
	void Update() {
		Vector3 scale = transform.localScale;
		// Grows 1.25 per second from 0.5, reaching full size in 0.4 seconds, clamped at 1.
		if(time < lifeTime && scale.x < 1f) {
			scale += Vector3.one * Time.deltaTime * 1.25f;
			if(scale.x > 1f) {
				scale = Vector3.one;
			}
			transform.localScale = scale;
		}

		time += Time.deltaTime;
		// shrink, then kill this
		if(time > lifeTime) {
			// After its lifetime it shrinks 1.5 per second; from full size it drops below 0.5 in
			// about a third of a second and is destroyed.
			scale -= Vector3.one * Time.deltaTime * 1.5f;
			if(scale.x < .5f) {
				Destroy(gameObject);
				return;
			}
			transform.localScale = scale;
		}
	}
}

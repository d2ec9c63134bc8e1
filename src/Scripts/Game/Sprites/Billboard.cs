using UnityEngine;

// Turns a sprite about the vertical axis so it faces the player's view (the main camera when no player is set).
public class Billboard : MonoBehaviour
{
	public static Transform player;

	void LateUpdate()
	{
		Transform target = player;
		if (target == null && Camera.main != null) target = Camera.main.transform;
		if (target == null) return;

		Vector3 direction = transform.position - target.position;
		direction.y = 0f;
		if (direction.sqrMagnitude > 0.0001f)
		{
			transform.rotation = Quaternion.LookRotation(direction);
		}
	}

	// stops facing the player and keeps the rotation set by the caller (e.g. a splat on a wall)
	public void ZeroRotation()
	{
		enabled = false;
	}
}

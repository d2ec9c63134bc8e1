using System.Collections.Generic;
using UnityEngine;

// One 8 x 8 tile cell of ChunkManager's grid. Its decorations are shown while the player's
// chunk scanner (a trigger sphere sized by PlayerController.SetChunkRadarSize) touches the cell.
public class Chunk : MonoBehaviour
{
	const float SIZE = 8f;
	const float HEIGHT = 64f;
	List<Transform> _decorations = new List<Transform>();
	int _scanners;
	bool _active = true;
	bool _managed;

	public void Init()
	{
		_decorations.Clear();
		_scanners = 0;
		_active = true;
		int layer = LayerMask.NameToLayer("Chunk");
		if (layer >= 0) gameObject.layer = layer;
		if (GetComponent<Collider>() == null)
		{
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.center = new Vector3(SIZE * 0.5f, 0f, SIZE * 0.5f);
			box.size = new Vector3(SIZE, HEIGHT, SIZE);
		}
	}

	// objects that live in the chunk and check IsActive() themselves (pickups, destructables)
	public void AddChild(Transform target)
	{
		target.SetParent(transform, true);
	}

	// decorations switched on and off with the chunk
	public void AddTransform(Transform target)
	{
		if (!_decorations.Contains(target)) _decorations.Add(target);
	}

	public void ShowDecorations(bool value)
	{
		_managed = true;
		_active = value;
		_decorations.RemoveAll(t => t == null);
		for (int i = 0; i < _decorations.Count; i++)
		{
			_decorations[i].gameObject.SetActive(value);
		}
	}

	public bool IsActive()
	{
		return _active;
	}

	public int GetDecorationCount()
	{
		return _decorations.Count;
	}

	void Update()
	{
		if (_managed && _active != _scanners > 0) ShowDecorations(_scanners > 0);
	}

	void OnTriggerEnter(Collider other)
	{
		if (IsScanner(other)) _scanners++;
	}

	void OnTriggerExit(Collider other)
	{
		if (IsScanner(other)) _scanners = Mathf.Max(0, _scanners - 1);
	}

	static bool IsScanner(Collider other)
	{
		return other.isTrigger && other.GetComponentInParent<PlayerController>() != null;
	}
}

/*
 * Splits the area around the origin into a 17 by 17 grid of chunk objects, 8 units apart from -64
 * to 64 on x and z, and lets other code look up, or register objects into, the chunk under a world
 * position. Awake claims the static instance when the feature is enabled, and Start builds the
 * grid. A coroutine waits 0.1 seconds, has the instance manager generate the objects registered
 * with it, then hides every chunk's decorations. Update renders the instanced objects and totals
 * the decorations of active chunks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChunkManager : MonoBehaviour
{
	public bool featureEnabled = true;
	[SerializeField] Transform _objectsParent;
	[SerializeField] GameObject _objectPrefab;
	[SerializeField] Chunk _chunkPrefab;
	[SerializeField] int _objectsVisible;
	List<Chunk> _chunks;
	/// <summary>
	/// Indexed by grid coordinate plus CHUNK_FROM, so grid -8..8 maps to array 0..16.
	/// </summary>
	Chunk[,] chunksArray = new Chunk[17, 17];
	const int CHUNK_SIZE = 8;
	const int MAP_WIDTH = 128;
	const int MAP_HEIGHT = 8;
	const int CHUNK_FROM = 8;
	static ChunkManager instance;
    private GUIStyle _textStyle = new GUIStyle();
    private void Awake()
	{
		Initialize();
	}

	void Start()
	{
		if (!featureEnabled)
		{
			gameObject.SetActive(false);
			instance = null;
			return;
		}
		_textStyle.fontStyle = FontStyle.Bold;
		_textStyle.normal.textColor = Color.white;
		_textStyle.fontSize = 24;
		_chunks = new List<Chunk>();
		for (int x = -CHUNK_FROM; x <= CHUNK_FROM; x++)
		{
			for (int z = -CHUNK_FROM; z <= CHUNK_FROM; z++)
			{
				Chunk chunk = Instantiate(_chunkPrefab);
				chunk.Init();
				chunk.transform.SetParent(transform);
				chunk.transform.position = new Vector3(x * CHUNK_SIZE, 0, z * CHUNK_SIZE);
				// The name uses the world offset: grid x = -1, z = 2 gives "CHUNK_-8_16".
				chunk.name = "CHUNK_" + (x * CHUNK_SIZE) + "_" + (z * CHUNK_SIZE);
				chunksArray[x + CHUNK_FROM, z + CHUNK_FROM] = chunk;
				_chunks.Add(chunk);
			}
		}
		StartCoroutine(StartDelay());
	}

    InstanceManager instanceManager = new InstanceManager();
    public void RegisterInstancedObject(GameObject prefab,Vector3 position)
    {
        instanceManager.Register(prefab, position);
    }

	System.Collections.IEnumerator StartDelay()
	{
		yield return new WaitForSeconds(0.1f);
        instanceManager.Generate();
        for (int i = 0; i < _chunks.Count; i++)
		{
			_chunks[i].ShowDecorations(value: false);
		}
	}

	public static Chunk GetChunk(Vector3 position)
	{
		// instance is null before Awake or with the feature off. Between Awake and Start the array
		// cells are still empty, so lookups return null there too.
		if (instance == null)
		{
			return null;
		}
		// The position is truncated to int, then divided: x = 10 gives 74 / 8 = 9, the chunk
		// placed at 8, and x = -3.5 gives 60 / 8 = 7, the chunk at -8. Positions past the grid are
		// clamped onto the edge chunks.
		int chunkX = (int)(position.x + 64f) / 8;
		int chunkZ = (int)(position.z + 64f) / 8;
		chunkX = Mathf.Clamp(chunkX, 0, 16);
		chunkZ = Mathf.Clamp(chunkZ, 0, 16);
		if (instance.chunksArray[chunkX, chunkZ] != null)
		{
			return instance.chunksArray[chunkX, chunkZ];
		}
		return null;
	}

	public static void AddChild(Transform target)
	{
		if (instance == null)
		{
			return;
		}
		int chunkX = (int)(target.transform.position.x + 64f) / 8;
		int chunkZ = (int)(target.transform.position.z + 64f) / 8;
		chunkX = Mathf.Clamp(chunkX, 0, 16);
		chunkZ = Mathf.Clamp(chunkZ, 0, 16);
		if (instance.chunksArray[chunkX, chunkZ] != null)
		{
			instance.chunksArray[chunkX, chunkZ].AddChild(target);
		}
	}

    int allObjects = 0;
	/// <summary>
	/// autoHide deactivates the target after it is handed to its chunk. allObjects counts every
	/// call made while an instance exists.
	/// </summary>
	public static void AddTransform(Transform target, bool autoHide = false)
	{
		if (instance == null)
		{
			return;
		}
		int chunkX = (int)(target.transform.position.x + 64f) / 8;
		int chunkZ = (int)(target.transform.position.z + 64f) / 8;
		chunkX = Mathf.Clamp(chunkX, 0, 16);
		chunkZ = Mathf.Clamp(chunkZ, 0, 16);
		if (instance.chunksArray[chunkX, chunkZ] != null)
		{
			instance.chunksArray[chunkX, chunkZ].AddTransform(target);
		}
		if (autoHide)
		{
			target.gameObject.SetActive(false);
		}
		instance.allObjects++;
	}

	void Update()
	{
        _objectsVisible = 0;

		instanceManager.Render();


        foreach (Chunk _chunk in _chunks)
		{
			if (_chunk.IsActive())
			{
				_objectsVisible += _chunk.GetDecorationCount();
			}
		}
	}
	public void Initialize()
	{
		if (featureEnabled)
		{
			if (instance == null)
			{
				instance = this;
			}
		}
	}

    private void OnGUI()
    {
        _objectsVisible = 0;
        foreach (Chunk _chunk in _chunks)
        {
            if (_chunk.IsActive())
            {
                _objectsVisible += _chunk.GetDecorationCount();
            }
        }
    }
}

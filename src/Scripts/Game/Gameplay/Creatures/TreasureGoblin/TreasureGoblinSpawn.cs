/*
 * Spawns a treasure goblin a single time, when the player enters its box trigger or when a linked
 * power node activates it. Start collects the positions of its target power nodes as candidate
 * spawn points and registers the spawn with Level. On activation it notifies Level, deactivates
 * itself and then instantiates the goblin at a random candidate point, or at its own position if
 * there are none. The found flag goes into save data, and loading a found spawn deactivates it
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TreasureGoblinSpawn : PowerNode, ISaveable {
	[SerializeField]
	private BoxCollider boxCollider;
	[SerializeField]
	private CreatureInfo goblinInfo;

	private Saveable saveable = new Saveable();
	private int uniqueId = -1;

	/// <summary>
	/// Box collider sizes picked by the Setup parameter; index 0 gives 1x1x1 and index 3 gives
	/// 2x1x2.
	/// </summary>
	private readonly Vector3[] bounds = new Vector3[] { new Vector3(1, 1, 1), new Vector3(2, 1, 1), new Vector3(1, 1, 2), new Vector3(2, 1, 2) };
	/// <summary>
	/// Filled once in Start; left empty when there are no target power nodes, which makes the
	/// goblin spawn at this object's position.
	/// </summary>
	List<Vector3> spawnPoints = new List<Vector3>();
	private bool found;

	private static Color debugBoxColor = new Color(1, 0.7f, 0.7f, 0.5f);

	public int UniqueId {
		get { return uniqueId; }
		private set { }
	}
	void Start() {
		foreach(PowerNode powerNode in targetPowerNodes) {
			spawnPoints.Add(powerNode.transform.position);
		}
	
	Level.RegisterTreasureGoblinSpawnPoint(this);
	}
	void OnTriggerEnter(Collider other) {
		if(!gameObject.activeSelf) return;
		if(other.gameObject.tag != "Player") {
			return;
		}
		Level.OnTreasureGoblinSpawnActivated(this);
		// Deactivating before spawning makes any later trigger or power node call return at the
		// activeSelf check, so only one goblin appears.
		gameObject.SetActive(false);
		SpawnTreasureGoblin();
	}
	internal override void OnPowerNodeActivated() {
		if(!gameObject.activeSelf) return;
		Level.OnTreasureGoblinSpawnActivated(this);
		gameObject.SetActive(false);
		SpawnTreasureGoblin();
	}

	void SpawnTreasureGoblin() {
		Vector3 pos;
		if(spawnPoints.Count == 0) {
			pos = transform.position;
		}
		else {
			// The integer Random.Range excludes its maximum, so with 3 points the index is 0, 1 or
			// 2.
			pos = spawnPoints[Random.Range(0, spawnPoints.Count)];
		}

		GameObject go = (GameObject)Instantiate(goblinInfo.prefab, pos, Quaternion.identity);
		go.GetComponent<CreatureTreasureGoblin>().Spawn();

		// Flags the spawn for saving only once, even if spawning happened again.
		if(!saveable.Flagged) {
			SaveGame.FlagSaveable(this);
		}
		found = true;
	}

	void SetParameter(int parameter) {
		// Out-of-range values are pinned to the table, e.g. 7 becomes 3 and -1 becomes 0.
		parameter = Mathf.Clamp(parameter, 0, bounds.Length - 1);
		boxCollider.size = bounds[parameter];
	}

	void OnDrawGizmos() {
		if(boxCollider == null) {
			return;
		}
		Gizmos.color = debugBoxColor;
		Gizmos.DrawCube(transform.transform.position, boxCollider.bounds.size);
	}


	public void Setup(int id, int parameter) {
		uniqueId = id;
		SetParameter(parameter);
	}

	public Saveable GetSaveable() {
		return saveable;
	}


	public void LoadObject(ref string[] val) {
		// val[1] is compared with the "1" that SaveObject writes for a found spawn; a found spawn
		// is restored as activated and hidden so it cannot spawn again.
		if(val[1] == "1") {
			found = true;
			SetActivationState(true);
			gameObject.SetActive(false);
		}
	}

	public string SaveObject() {
		return saveable.ID + "=" + (found ? "1" : "0");
	}
}

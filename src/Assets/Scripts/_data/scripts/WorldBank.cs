/*
 * Holds world-level catalogs: ambient settings, skyboxes, lore pages and saveable prefabs with
 * string ids. Each catalog is searched from the start for the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "World Bank", menuName = "Wizordum/World Bank", order = 10)]
public class WorldBank : ScriptableObject {

	[Serializable] public class DynamicSaveable {
		public GameObject prefab;
		[TextArea(1,1)]
		public string id;
	}

	public List<AmbientData> ambientData;
	public List<SkyboxData> skyboxData;
	public List<LoreData> loreData;
	public DynamicSaveable[] saveables;

	public void GenerateUIDs()
	{
	}

	public AmbientData GetAmbientData(int id) {
		foreach(var data in ambientData) {
			if (data.id == id)
				return data;
		}
		// Unlike the other lookups, an unknown ambient id falls back to the first entry rather
		// than null.
		return ambientData[0];
	}

	public SkyboxData GetSkyboxData(int id)
	{
		foreach (var data in skyboxData)
		{
			if (data.id == id)
				return data;
		}
		return null;
	}

	public int GetAmbientDataIndex(int id) {
		for(int i = 0; i < ambientData.Count; i++) {
			if (ambientData[i].id == id)
				return i;
		}
		// The index lookups return -1 when no entry has the id.
		return -1;
	}

	public int GetSkyboxDataIndex(int id)
	{
		for (int i = 0; i < skyboxData.Count; i++)
		{
			if (skyboxData[i].id == id)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Maps a prefab name to its saveable id, returning an empty string when none matches;
	/// GetSaveable does the reverse, from id to prefab.
	/// </summary>
	public string GetSaveableID(string prefabName) {
		foreach (var data in saveables) {
			if (data.prefab.name == prefabName)
				return data.id;
		}
		return "";
	}
	
	public GameObject GetSaveable(string id) {
		foreach(var data in saveables) {
			if (data.id == id)
				return data.prefab;
		}
		return null;
	}

    internal LoreData GetLore(short param) {
        // List.Find returns the first lore entry with the id, or null if there is none.
        return loreData.Find((x) => { return x.id == param;  });
    }
}

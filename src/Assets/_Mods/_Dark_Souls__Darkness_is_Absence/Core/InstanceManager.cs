/*
 * Collects decoration positions per prefab and draws them with GPU instancing rather than as scene
 * objects. Register only records positions, and Generate turns them into transform matrices split
 * into batches. Render submits those batches, so anything registered after the last Generate is
 * not drawn until Generate runs again. Render draws for the current frame only, so it has to be
 * called every frame.
 */
using System.Collections.Generic;
using UnityEngine;

// Decorations registered by position and drawn with GPU instancing every frame instead of as scene objects.
public class InstanceManager
{
	const int BATCH_SIZE = 1023; // most instances one DrawMeshInstanced call takes

	class Batch
	{
		public Mesh mesh;
		public Material material;
		public Matrix4x4[] matrices;
	}

	/// <summary>
	/// Positions per prefab; the same position registered twice yields two instances.
	/// </summary>
	Dictionary<GameObject, List<Vector3>> registered = new Dictionary<GameObject, List<Vector3>>();
	List<Batch> batches = new List<Batch>();

	public int InstanceCount { get; private set; }

	public void Register(GameObject prefab, Vector3 position)
	{
		if (prefab == null) return;
		if (!registered.TryGetValue(prefab, out List<Vector3> positions))
		{
			positions = new List<Vector3>();
			registered.Add(prefab, positions);
		}
		positions.Add(position);
	}

	// builds the instance matrices of everything registered so far
	public void Generate()
	{
		batches.Clear();
		InstanceCount = 0;
		foreach (KeyValuePair<GameObject, List<Vector3>> pair in registered)
		{
			Transform root = pair.Key.transform;
			MeshFilter filter = pair.Key.GetComponentInChildren<MeshFilter>();
			MeshRenderer renderer = pair.Key.GetComponentInChildren<MeshRenderer>();
			// Prefabs without a mesh, renderer or material are skipped; only the first MeshFilter
			// and MeshRenderer found under the prefab are used.
			if (filter == null || filter.sharedMesh == null || renderer == null || renderer.sharedMaterial == null) continue;

			// Maps the mesh child's placement into the prefab root's space, so a mesh offset
			// inside the prefab survives instancing.
			Matrix4x4 offset = root.worldToLocalMatrix * filter.transform.localToWorldMatrix;
			List<Vector3> positions = pair.Value;
			// Example: 2500 positions give batches of 1023, 1023 and 454.
			for (int start = 0; start < positions.Count; start += BATCH_SIZE)
			{
				Batch batch = new Batch();
				batch.mesh = filter.sharedMesh;
				batch.material = renderer.sharedMaterial;
				batch.matrices = new Matrix4x4[Mathf.Min(BATCH_SIZE, positions.Count - start)];
				for (int i = 0; i < batch.matrices.Length; i++)
				{
					batch.matrices[i] = Matrix4x4.TRS(positions[start + i], root.rotation, root.localScale) * offset;
				}
				batches.Add(batch);
				InstanceCount += batch.matrices.Length;
			}
		}
	}

	public int BatchCount => batches.Count;

	// hands each batch to the renderer
	public void Render()
	{
		RenderedInstances = 0;
		for (int i = 0; i < batches.Count; i++)
		{
			Graphics.DrawMeshInstanced(batches[i].mesh, 0, batches[i].material, batches[i].matrices, batches[i].matrices.Length);
			RenderedInstances += batches[i].matrices.Length;
		}
	}

	public int RenderedInstances { get; private set; }
}

/*
 * Registers itself with Level under its field type at Start, and when disabled clears its minimap
 * tile, removes its collider from local nav-mesh sources, then deactivates.
 */
using UnityEngine;

public class MagicField : MonoBehaviour 
{
	[SerializeField] private MagicFieldType type;

	public MagicFieldType FieldType { get { return type; } }

	private void Start()
	{
		Level.RegisterMagicField(this, type);
	}

    public void OnFieldDisabled()
    {
        Vector3Int coords = Vector3Int.RoundToInt(transform.position);
        Minimap.ClearMinimapTileCenter(coords.x, coords.z, coords.y + 3);
        LocalNavMeshBuilder.Instance.RemoveBuildSource(GetComponent<BoxCollider>());
        gameObject.SetActive(false);
    }
}

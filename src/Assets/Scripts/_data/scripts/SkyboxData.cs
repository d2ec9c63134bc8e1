/*
 * Describes a selectable skybox with its material and preview image; WorldBank finds entries by
 * matching id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Skybox Data", menuName = "Wizordum/Skybox Data", order = 1)]
public class SkyboxData : ScriptableObject {
    public string displayName = "";

    public int id = -1;
    public Material material;
    public Texture2D skyboxPreview;
    
    public bool available = true;
}

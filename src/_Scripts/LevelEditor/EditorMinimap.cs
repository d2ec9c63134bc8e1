/*
 * Draws the editor's ground walls into a MAP_SIZE square texture, backed by a pixel array on the
 * CPU side. SetWall changes only the array unless told to apply, and ApplyPixels uploads it. Init
 * builds everything lazily and runs from Awake, the Texture property and each public method, so
 * calls made before Awake still work.
 */
using UnityEngine;
using UnityEngine.UI;
using LevelEditorDefines;

// Overview of the editor's ground layer: one pixel per tile, walls drawn in wallColor.
public class EditorMinimap : MonoBehaviour
{
    [SerializeField] RawImage image;
    [SerializeField] Color wallColor = Color.white;
    [SerializeField] Color emptyColor = new Color(0f, 0f, 0f, 0f);

    Texture2D texture;
    /// <summary>
    /// Row-major by z then x, matching the layout SetPixels expects.
    /// </summary>
    Color[] pixels;

    public Texture2D Texture { get { Init(); return texture; } }

    void Awake()
    {
        Init();
    }

    void Init()
    {
        if (texture != null) return;
        texture = new Texture2D(Defines.MAP_SIZE, Defines.MAP_SIZE, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;
        pixels = new Color[Defines.MAP_SIZE * Defines.MAP_SIZE];
        Clear();
        if (image) image.texture = texture;
    }

    // marks the ground tile (x, z) as wall; apply = upload at once (callers batch with ApplyPixels)
    public void SetWall(int x, int z, bool apply)
    {
        Init();
        // Tile coordinates are shifted by MAP_CENTER - 1, so tile 1 - MAP_CENTER lands on pixel 0.
        // Tiles outside the texture are dropped silently.
        int px = x + Defines.MAP_CENTER - 1;
        int pz = z + Defines.MAP_CENTER - 1;
        if (px < 0 || pz < 0 || px >= Defines.MAP_SIZE || pz >= Defines.MAP_SIZE) return;
        pixels[pz * Defines.MAP_SIZE + px] = wallColor;
        if (apply) ApplyPixels();
    }

    public void ApplyPixels()
    {
        Init();
        texture.SetPixels(pixels);
        texture.Apply();
    }

    public void Clear()
    {
        // Before the texture exists, Init does the clearing, because it calls Clear right after
        // creating the texture.
        if (texture == null) { Init(); return; }
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = emptyColor;
        }
        ApplyPixels();
    }
}

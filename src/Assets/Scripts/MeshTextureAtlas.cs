/*
 * Shows one fixed cell of a rows × columns texture atlas on a mesh by setting its material's scale
 * and offset; GameParticle calls Initialize and then SetTextureFrame to choose its frame. Cells
 * are numbered left to right from the top row, with the same layout math as MeshAtlasAnimation.
 */
using UnityEngine;

public class MeshTextureAtlas : MonoBehaviour
{
    [Header("Links")]
    [SerializeField] private MeshRenderer meshRenderer;

    [Header("Atlas size")]
    [SerializeField] private int rows = 1;
    [SerializeField] private int columns = 1;

    [SerializeField] private int textureFrame;

    [Header("Settings")]
    private Material material;

    public int CurrentFrame { get { return this.textureFrame; } }
    public Material Material { get { return this.material; } }

    private Vector2 scaleFactor = Vector2.zero;

    private void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        // Takes the renderer's per-object material instance, so changing the offset does not
        // affect other objects that share the material.
        material = meshRenderer.material;
        scaleFactor.x = 1f / (float)columns;
        scaleFactor.y = 1f / (float)rows;
        material.mainTextureScale = scaleFactor;
        material.mainTextureOffset = Vector2.zero;

        UpdateTexture();
    }

    private void UpdateTexture()
    {
        int col = textureFrame / columns;
        int row = textureFrame % columns;
        material.mainTextureOffset = scaleFactor * new Vector2(row, rows - col - 1);
    }

    public void SetTextureFrame(int frame)
    {
        // Initializes on demand when SetTextureFrame runs before Start.
        if (material == null)
            Initialize();

        textureFrame = frame;
        UpdateTexture();
    }
}

/*
 * Every frame, casts the mouse ray onto a horizontal plane at the active layer's height and snaps
 * the hit to a grid position, which it sends to the placement pointer. The snapping rule follows
 * LevelEditor's edit mode and block type: fences and walls in wall mode have their own EditorUtil
 * rules, and everything else uses the object rule. A layer change moves both the raycast plane and
 * the visible grid mesh. Other code reads the last snapped position and whether it is valid
 * through the static Instance, which is set in Start.
 */
using UnityEngine;

/// <summary>
/// Doesn't actually "generate" a grid. Just uses a shader for that.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class EditorGrid : MonoBehaviour
{
    [Header("References")]
    public Camera editorCamera;
    public PlacementPointer placementPointer;

    [Header("UI")]
    public LabelExtended labelLayer;

    [Header("Settings")]
    public bool debug = false;

    /// <summary>
    /// The layer number is also the world height of the raycast plane.
    /// </summary>
    private int activeLayer = 0;

    /// <summary>
    /// Starts at height 0 to match layer 0.
    /// </summary>
    private Plane gridPlane = new Plane(Vector3.up, Vector3.zero);
    private Vector3 pointOnPlane = Vector3.zero;
    private Vector3 pointOnGround = Vector3.zero;

    /// <summary>
    /// Null until Start has run.
    /// </summary>
    public static EditorGrid Instance;

    private Vector3 cameraPosition = Vector3.zero;

    private Ray cameraRay;
    private float rayDistance;

    public int Layer { get { return activeLayer; } private set { } }

    private Vector3 tilePosition;

    private bool validTilePosition = false;

    public Vector3 PointOnGround { get { return pointOnGround; } private set { } }

    #region MONO

    private void Start()
    {
        Instance = this;
        Initialize();
    }

    /// <summary>
    /// Rounds the placement pointers position to nearest available grid position according to the active layers clamping settings.
    /// </summary>
    public void RoundPlacementPointerPosition()
    {
        // Re-snaps the stored position with the object rule, whatever the edit mode.
        tilePosition = EditorUtil.GetFixedObjectPositionEditor(tilePosition, activeLayer);

        placementPointer.SetTilePosition(tilePosition);
    }

    private void LateUpdate()
    {
        cameraRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (gridPlane.Raycast(cameraRay, out rayDistance))
        {
            tilePosition = cameraRay.GetPoint(rayDistance);
            // pointOnGround keeps the raw hit, before clamping and snapping.
            pointOnGround = tilePosition;

            // Keeps x and z in -63..64, a 128-unit span that matches the 128 scale given to the
            // grid in Initialize.
            tilePosition.x = Mathf.Clamp(tilePosition.x, -63, 64);
            tilePosition.z = Mathf.Clamp(tilePosition.z, -63, 64);

            if(LevelEditor.GetEditMode() == LevelEditorDefines.EditMode.walls)
            {
                if(LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.fence)
                {
                    tilePosition = EditorUtil.GetFixedFencePositionEditor(tilePosition, activeLayer);
                }
                else
                {
                    tilePosition = EditorUtil.GetFixedWallPositionEditor(tilePosition, activeLayer);
                }
            }
            else
            {
                tilePosition = EditorUtil.GetFixedObjectPositionEditor(tilePosition, activeLayer);
            }

            placementPointer.SetTilePosition(tilePosition);

            // The pointer style is set only on the change from invalid to valid, not every frame.
            if(!validTilePosition)
            {
                placementPointer.SetStyle(PlacementPointer.Style.valid);
            }

            validTilePosition = true;
            
            if(debug)
            {
                Debug.DrawLine(Camera.main.transform.position, cameraRay.GetPoint(rayDistance), Color.green, Time.deltaTime, false);
            }
        }
        else
        {
            // When the ray misses the plane, the pointer turns invalid and tilePosition keeps its
            // last value.
            placementPointer.SetStyle(PlacementPointer.Style.invalid);
            validTilePosition = false;
        }
    }
    #endregion

    /// <summary>
    /// Use to initialize the grid when level editor is started.
    /// </summary>
    private void Initialize()
    {
        transform.localScale = new Vector3(128, 128, 1);
        cameraPosition = Camera.main.transform.position;
    }

    /// <summary>
    /// Stepping with LowerLayer and UpperLayer stays within -1..1, although SetLayer itself accepts
    /// -3..3.
    /// </summary>
    public void LowerLayer()
    {
        if(activeLayer > -1)
        {
            SetLayer(activeLayer - 1);
        }
    }

    public void UpperLayer()
    {
        if (activeLayer < 1)
        {
            SetLayer(activeLayer + 1);
        }
    }

    public void SetLayer(int layer)
    {
        if(layer < -3 || layer > 3)
        {
            return;
        }

        activeLayer = layer;

        pointOnPlane = new Vector3(0, activeLayer, 0);

        gridPlane.SetNormalAndPosition(Vector3.up, pointOnPlane);

        // The mesh sits 0.01 above the layer height and is centred at 0.5 on x and z; for example,
        // layer 1 puts it at (0.5, 1.01, 0.5).
        Vector3 newPosition = (Vector3.up * layer) + (Vector3.up * 0.01f);
        newPosition.x = newPosition.z = 0.5f;
        transform.position = newPosition;
        labelLayer.SetValue(layer.ToString());
    }

    /// <summary>
    /// Returns the grid tile position under the cursor.
    /// </summary>
    /// <returns></returns>
    public Vector3 GetPosition()
    {
        return tilePosition;
    }

    public bool IsValidPosition()
    {
        return validTilePosition;
    }

    /// <summary>
    /// Always uses the wall snapping rule and returns Vector3.zero when the ray misses the plane.
    /// </summary>
    public Vector3 GetGridPositionFromMouse()
    {
        Vector3 mp = Input.mousePosition;

        Ray mouseRay = Camera.main.ScreenPointToRay(mp);
        float dist = 0;

        if(gridPlane.Raycast(mouseRay, out dist))
        {
            return EditorUtil.GetFixedWallPositionEditor(mouseRay.GetPoint(dist), activeLayer);
        }

        return Vector3.zero;
    }

    internal Vector3 GetRoundedPosition(Vector3 pos)
    {
        return EditorUtil.GetFixedObjectPositionEditor(pos, activeLayer);
    }
}

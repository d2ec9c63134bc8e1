/*
 * Drives the level editor's placement cursor. Each physics step, a downward raycast colors it
 * valid or invalid, then the current edit mode decides the rest: dragging a picked object in
 * navigation, C/V area-fill rectangles and Alt axis locking in walls mode, or aiming at wall faces
 * in texturing. Each frame, Update shows the tile coordinate and turns Shift+Q/E into quarter-turn
 * rotations of the active preview. Callers move the pointer through SetTilePosition, which applies
 * any axis lock. The instance set in Start backs the static SelectedActor, and LastFillArea keeps
 * the most recent fill rectangle.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class PlacementPointer : MonoBehaviour
{
    /// <summary>
    /// Set in Start to the last started pointer; SelectedActor returns null until then.
    /// </summary>
    private static PlacementPointer instance;

    [Header("Settings")]
    public LayerMask rayCheckLayer;

    [Header("Properties")]
    public Renderer[] renderers;

    [Header("References")]
    public Transform placementObjectsNode;
    public EditorGrid grid;
    public Transform areaDraggingNode;
    public Material materialArea;
    public Transform objectSelector;
    public TextMeshProUGUI labelPosition;

    [Header("Placement transforms")]
    public Transform poWall;
    public Transform poFloor;
    public Transform poCeiling;
    public Transform poFence;
    public Transform poFenceCorner;
    public Transform poObject;
    public Transform poWater;
    public Transform poTexture;
    public Transform poEdge;

    [Header("Sounds")]
    public AudioSource soundSource;

    public enum Style
    {
        none = -1,
        valid = 0,
        invalid = 1
    }

    public Color colorOK = new Color(0, 0, 1);
    public Color colorError = new Color(1, 0, 0);
    /// <summary>
    /// Starts as none, which SetStyle paints with colorOK, but ValidPosition stays false until the
    /// first RefreshPointer.
    /// </summary>
    private Style style = Style.none;

    private Vector3 lastPosition = Vector3.zero;
    private GameObject targetWall;

    /// <summary>
    /// Indexed x, y, z. While Alt is held, the true entries pin those coordinates to
    /// lockedAxisValue in SetTilePosition.
    /// </summary>
    private bool[] lockedAxis = new bool[3];
    private bool lockedDirection = false;
    /// <summary>
    /// Zero means no axis has been chosen yet. The first move while locked picks one and stores the
    /// rounded position here.
    /// </summary>
    private Vector3Int lockedAxisValue = Vector3Int.zero;
    private bool areaDragging = false;
    private Vector3Int startDragPosition;
    private Vector3Int endDragPosition;


    private Transform objectDragging;

    public Transform ObjectDragging
    {
        get { return objectDragging; }
    }

    Vector3 objectDragOffset = Vector3.zero;
    Vector3 objectDragStartPosition = Vector3.zero;

    public bool ValidPosition
    {
        get
        {
            return style == Style.valid;
        }
        private set
        {
        }
    }

    /// <summary>
    /// Rounds to the nearest tile and lifts by half a unit: (2.4, 0.2, -1.6) gives (2, 0.5, -2).
    /// </summary>
    public Vector3 Position
    {
        get
        {
            Vector3 pos = base.transform.position;
            Vector3 floorOffset = Vector3.up * 0.5f;
            pos = Vector3Int.RoundToInt(pos) + floorOffset;
            return pos;
        }
        private set
        {
        }
    }

    public Vector3Int TilePosition
    {
        get
        {
            Vector3 pos = base.transform.position;
            Vector3Int posRoundInt = Vector3Int.RoundToInt(pos);
            return posRoundInt;
        }
        private set
        {
        }
    }

    public bool Visible
    {
        get
        {
            return placementObjectsNode.gameObject.activeSelf;
        }
        private set
        {
        }
    }
    /// <summary>
    /// Resolves to null when texturing mode has no wall or fence under the mouse.
    /// </summary>
    public GameWall TargetWall
    {
        get
        {
            if (!targetWall)
            {
                return null;
            }
            return targetWall.GetComponent<GameWall>();
        }
        private set
        {
        }
    }
    private int targetWallSide = -1;
    public int TargetWallSide
    {
        get
        {
            return targetWallSide;
        }
        private set
        {
        }
    }
    /// <summary>
    /// 0-3 rotation(0, 90, 180, 270)
    /// </summary>
    public int floorRotation;
    public int fenceRotation;
    public int wallRotation;
    public int waterRotation;
    public int ceilingRotation;
    public int fenceCornerRotation;
    public int edgeRotation;

    /// <summary>
    /// 0-3 rotation(0, 90, 180, 270)
    /// </summary>
    public int FenceRotation
    {
        get
        {
            return Mathf.Clamp(fenceRotation, 0, 3);
        }
        private set { }
    }
    /// <summary>
    /// 0-3 rotation(0, 90, 180, 270)
    /// </summary>
    public int CeilingRotation
    {
        get
        {
            return Mathf.Clamp(ceilingRotation, 0, 3);
        }
        private set { }
    }

    /// <summary>
    /// 0-3 rotation(0, 90, 180, 270)
    /// </summary>
    public int FloorRotation
    {
        get
        {
            return Mathf.Clamp(floorRotation, 0, 3);
        }
        private set { }
    }
    /// <summary>
    /// 0-3 rotation(0, 90, 180, 270)
    /// </summary>
    public int WallRotation
    {
        get
        {
            return Mathf.Clamp(wallRotation, 0, 3);
        }
        private set { }
    }

    /// <summary>
    /// 0-3 rotation(0, 90, 180, 270)
    /// </summary>
    public int WaterRotation
    {
        get
        {
            return Mathf.Clamp(waterRotation, 0, 3);
        }
        private set { }
    }

    /// <summary>
    /// 0-3 rotation(0, 90, 180, 270)
    /// </summary>
    public int FenceCornerRotation
    {
        get
        {
            return Mathf.Clamp(fenceCornerRotation, 0, 3);
        }
        private set { }
    }

    public int EdgeRotation
    {
        get
        {
            return Mathf.Clamp(edgeRotation, 0, 3);
        }
        private set { }
    }

    private EditorActor selActor;

    /// <summary>
    /// Reads from the current object template, or 0 before SetObjectTemplate has produced one with
    /// an EditorGameObject.
    /// </summary>
    public int EditorParameter1
    {
        get
        {
            if (template != null)
            {
                return template.EditorParam1;
            }
            return 0;
        }
    }

    public int EditorParameter2
    {
        get
        {
            if (template != null)
            {
                return template.EditorParam2;
            }
            return 0;
        }
    }

    public static EditorActor SelectedActor
    {
        get
        {
            if (!instance) return null;
            return instance.selActor;
        }
    }

    public static LevelEditor.FillArea LastFillArea;

    private GameObject lastSelectedObjectPrefab;
    public GameObject SelectedObjectPrefab
    {
        get
        {
            return lastSelectedObjectPrefab;
        }
        private set { }
    }

    private EditorGameObject template;

    private void Start()
    {
        instance = this;
        SetStyle(style);
    }

    /// <summary>
    /// RefreshPointer runs first, so the valid/invalid style is current before any mode handler
    /// runs in the same step.
    /// </summary>
    private void FixedUpdate()
    {
        RefreshPointer();

        LevelEditorDefines.EditMode editMode = LevelEditor.GetEditMode();
        switch (editMode)
        {
            case LevelEditorDefines.EditMode.navigation:
                Update_Navigation();
                break;
            case LevelEditorDefines.EditMode.walls:
                Update_WallMode();
                break;
            case LevelEditorDefines.EditMode.texturing:
                Update_TextureMode();
                break;
        }
    }

    private void Update()
    {
        // Rotation keys work only in walls mode, only with LeftShift held, and only for the
        // preview matching the current block type; Q turns by -1 and E by +1.
        labelPosition.text = TilePosition.ToString();

        if (LevelEditor.GetEditMode() == LevelEditorDefines.EditMode.walls)
        {
            if (EditorUtil.IsFenceBlockType(LevelEditor.GetBlockType()))//if fence, rotate fence
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.Q))
                    {
                        RotateFence(-1);
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        RotateFence(1);
                    }
                }
            }
            else if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.floor)//if floor, rotate floor
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.Q))
                    {
                        RotateFloor(-1);
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        RotateFloor(1);
                    }
                }
            }
            else if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.ceiling)//if ceiling, rotate ceiling
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.Q))
                    {
                        RotateCeiling(-1);
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        RotateCeiling(1);
                    }
                }
            }
            else if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.wall)//if wall, rotate wall
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.Q))
                    {
                        RotateWall(-1);
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        RotateWall(1);
                    }
                }
            }
            else if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.edge)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.Q))
                    {
                        RotateEdge(-1);
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        RotateEdge(1);
                    }
                }
            }
            else if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.liquid)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.Q))
                    {
                        RotateWater(-1);
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        RotateWater(1);
                    }
                }
            }

        }
    }

    public void SetObjectDragging(Transform target, bool skipOffset = false)
    {
        objectDragging = target;

        // Only the horizontal offset is kept, so the object keeps its XZ distance from the pointer
        // while following it; skipOffset drops it and snaps the object under the pointer.
        objectDragOffset = target.position - this.transform.position;
        objectDragOffset.y = 0;

        // Remembered so release can compare where the object ended up against where it began. The
        // target must be non-null, since its position is read above.
        objectDragStartPosition = target.position;

        if (skipOffset)
        {
            objectDragOffset = Vector3.zero;
        }
    }

    /// <summary>
    /// While the left button is held, the object snaps each step to the grid-rounded pointer
    /// position plus the offset. Releasing clears the drag.
    /// </summary>
    private void Update_Navigation()
    {
        if (objectDragging)
        {
            if (!Input.GetMouseButton(0))
            {
                // The blink and paint sound play only when this start-minus-current-plus-offset
                // measure exceeds 0.1.
                if ((objectDragStartPosition - objectDragging.transform.position + objectDragOffset).magnitude > 0.1f)
                {
                    TransformAnimator.PlayBlinkAnimation(objectDragging, 8f, 0.1f);
                    SoundPlayer.PlaySound(SoundPlayer.SoundBank.editorPaintTexture, 1f);
                }

                objectDragging = null;
                return;
            }

            objectDragging.transform.position = grid.GetRoundedPosition(this.transform.position + objectDragOffset);
        }
    }


    private void Update_WallMode()
    {
        // Holding either C or V starts an area drag at the current tile. Releasing both ends it.
        bool keyFillPressed = Input.GetKey(KeyCode.C) || Input.GetKey(KeyCode.V);
        if (!areaDragging && keyFillPressed)
        {
            areaDragging = true;

            startDragPosition = TilePosition;
            endDragPosition = startDragPosition;

            areaDraggingNode.gameObject.SetActive(true);
            areaDraggingNode.transform.position = startDragPosition;
        }

        else if (areaDragging && !keyFillPressed)
        {
            // Called while areaDragging is still true, so GetFillArea returns the dragged
            // rectangle rather than a single tile; clearing the flag first would lose it.
            LastFillArea = GetFillArea();

            areaDragging = false;
            areaDraggingNode.gameObject.SetActive(false);
        }

        if (areaDragging)
        {
            endDragPosition = TilePosition;

            Vector3Int diff = endDragPosition - startDragPosition;
            // Counts are inclusive: dragging from x = 2 to x = 0 spans 3 tiles.
            float tilesX = Mathf.Abs(diff.x) + 1;
            float tilesZ = Mathf.Abs(diff.z) + 1;

            areaDraggingNode.localScale = new Vector3(tilesX, 0.01f, tilesZ);

            Vector3Int finalPos = startDragPosition;

            // The preview is anchored at the larger X and Z of the two corners. From start (2,0,5)
            // to end (0,0,7), diff is (-2,0,2), finalPos is (2,0,7), and the node sits at (2.5, 0,
            // 7.5) with scale (3, 0.01, 3).
            if (diff.x > 0)
            {
                finalPos.x = (endDragPosition.x);
            }

            if (diff.z > 0)
            {
                finalPos.z = endDragPosition.z;
            }

            areaDraggingNode.transform.position = finalPos + new Vector3(0.5f, 0, 0.5f);

            // With V held, the area material's tiling counts are forced to 1 instead of the
            // rectangle's tile counts.
            bool patternLocked = Input.GetKey(KeyCode.V);
            materialArea.SetInt("TilesX", patternLocked ? 1 : (int)tilesX);
            materialArea.SetInt("TilesY", patternLocked ? 1 : (int)tilesZ);
        }

        if (Input.GetKey(KeyCode.LeftAlt) && !lockedDirection)
        {
            lockedDirection = true;
        }

        // Releasing Alt clears the lock and every locked axis, so the next Alt press picks a fresh
        // axis from the next move.
        if (lockedDirection && !Input.GetKey(KeyCode.LeftAlt))
        {
            lockedDirection = false;

            lockedAxisValue = Vector3Int.zero;
            for (int i = 0; i < 3; i++)
            {
                lockedAxis[i] = false;
            }
        }
    }

    private void Update_TextureMode()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit = new RaycastHit();

        // Casts from the mouse through the main camera up to 100 units, against the editor texture
        // layer only.
        if (Physics.Raycast(ray, out hit, 100f, (int)Game.Defines.layers.editorTexture))
        {
            if (hit.collider.tag == "Wall" || hit.collider.tag == "Fence")
            {
                poTexture.forward = hit.normal;

                float offsetScale = 0.51f;

                // The preview moves out from the collider's center by half its bounds along the
                // hit normal's axis. If several axes pass the check, the last one wins. The extra
                // 0.001 places it just outside the face.
                if (Mathf.Abs(hit.normal.x) > 0.1f)
                {
                    offsetScale = hit.collider.bounds.size.x * 0.5f;
                }
                if (Mathf.Abs(hit.normal.y) > 0.1f)
                {
                    offsetScale = hit.collider.bounds.size.y * 0.5f;
                }
                if (Mathf.Abs(hit.normal.z) > 0.1f)
                {
                    offsetScale = hit.collider.bounds.size.z * 0.5f;
                }

                poTexture.transform.position = hit.collider.transform.position + hit.normal * (offsetScale + 0.001f);
                poTexture.gameObject.SetActive(true);
                targetWall = hit.collider.gameObject;

                // Assumes two triangles per face, as on a cube mesh: triangles 4 and 5 both give
                // side 2.
                targetWallSide = hit.triangleIndex / 2;
            }
            else
            {
                targetWallSide = -1;
                targetWall = null;
                poTexture.gameObject.SetActive(false);
            }
        }
        else
        {
            targetWallSide = -1;
            targetWall = null;
            poTexture.gameObject.SetActive(false);
        }
    }

    private void RefreshPointer()
    {
        RaycastHit hit;
        // Starts 1.5 above the pointer and reaches 2 units down, 0.5 below it. Any collider on
        // rayCheckLayer in that span marks the tile invalid.
        Physics.Raycast(this.transform.position + Vector3.up * 1.5f, Vector3.down, out hit, 2f, (int)rayCheckLayer);

        if (hit.collider) SetStyle(Style.invalid);
        else SetStyle(Style.valid);
    }

    /// <summary>
    /// Renderer.materials gives this renderer its own material instances, so recoloring does not
    /// touch shared materials. Every style other than invalid uses colorOK.
    /// </summary>
    public void SetStyle(Style newStyle)
    {
        style = newStyle;
        foreach (Renderer rend in renderers)
        {
            foreach (Material material in rend.materials)
            {
                if (style == Style.invalid) material.color = colorError;
                else material.color = colorOK;
            }
        }
    }

    public void SetTilePosition(Vector3 newPosition)
    {
        // In texturing mode the pointer stays where it is, because aiming follows the mouse
        // raycast instead.
        if (LevelEditor.GetEditMode() == LevelEditorDefines.EditMode.texturing)
        {
            return;
        }

        lastPosition = this.transform.position;

        if (newPosition != lastPosition)
        {
            if (areaDragging)
            {
                soundSource.clip = Game.Sounds.editorDrag;
                soundSource.Play();
                // The drag sound plays only on a move while area dragging, with volume randomized
                // in 0.3–0.4 and pitch in 0.9–1.1.
                soundSource.volume = Random.Range(0.3f, 0.4f);
                soundSource.pitch = Random.Range(0.9f, 1.1f);
            }
        }

        // The lock axis comes from the first move after Alt is pressed. A mostly-X move (dx 3, dz
        // 1) pins Z, so the pointer then slides only along X; otherwise X is pinned.
        if (lockedDirection && lockedAxisValue == Vector3Int.zero && lastPosition != newPosition)
        {
            Vector3 diff = newPosition - lastPosition;

            if (Mathf.Abs(diff.x) > Mathf.Abs(diff.z))
            {
                lockedAxis[2] = true;
            }
            else
            {
                lockedAxis[0] = true;
            }
            lockedAxisValue = Vector3Int.RoundToInt(newPosition);
        }

        if (lockedDirection)
        {
            if (lockedAxis[0]) newPosition.x = lockedAxisValue.x;
            if (lockedAxis[1]) newPosition.y = lockedAxisValue.y;
            if (lockedAxis[2]) newPosition.z = lockedAxisValue.z;
        }

        this.transform.position = newPosition;
    }

    public void Show(bool show)
    {
        placementObjectsNode.gameObject.SetActive(show);
    }

    /// <summary>
    /// OnWallTypeChanged runs first, so leaving walls mode hides every block preview before the
    /// object and texture previews are set.
    /// </summary>
    public void OnEditModeChanged()
    {
        LevelEditorDefines.EditMode mode = LevelEditor.GetEditMode();

        OnWallTypeChanged(); // Refresh

        poObject.gameObject.SetActive(mode == LevelEditorDefines.EditMode.objects
            || mode == LevelEditorDefines.EditMode.enemies
            || mode == LevelEditorDefines.EditMode.doodads
            || mode == LevelEditorDefines.EditMode.pickups);

        poTexture.gameObject.SetActive(mode == LevelEditorDefines.EditMode.texturing);
    }

    /// <summary>
    /// Each block preview is shown only in walls mode with the matching block type. Unassigned
    /// previews are skipped.
    /// </summary>
    public void OnWallTypeChanged()
    {
        LevelEditorDefines.BlockType wallType = LevelEditor.GetBlockType();
        LevelEditorDefines.EditMode editMode = LevelEditor.GetEditMode();

        if (poWall)
        {
            poWall.gameObject.SetActive(editMode == LevelEditorDefines.EditMode.walls && wallType == LevelEditorDefines.BlockType.wall);
        }

        if (poFloor)
        {
            poFloor.gameObject.SetActive(editMode == LevelEditorDefines.EditMode.walls && wallType == LevelEditorDefines.BlockType.floor);
        }

        if (poFence)
        {
            poFence.gameObject.SetActive(editMode == LevelEditorDefines.EditMode.walls && wallType == LevelEditorDefines.BlockType.fence);
        }
        if (poFenceCorner)
        {
            poFenceCorner.gameObject.SetActive(editMode == LevelEditorDefines.EditMode.walls && wallType == LevelEditorDefines.BlockType.fenceCorner);
        }

        if (poCeiling)
            poCeiling.gameObject.SetActive(editMode == LevelEditorDefines.EditMode.walls && wallType == LevelEditorDefines.BlockType.ceiling);


        if (poWater)
        {
            poWater.gameObject.SetActive(editMode == LevelEditorDefines.EditMode.walls && wallType == LevelEditorDefines.BlockType.liquid);
        }

        if (poEdge)
        {
            poEdge.gameObject.SetActive(editMode == LevelEditorDefines.EditMode.walls && wallType == LevelEditorDefines.BlockType.edge);
        }
    }

    /// <summary>
    /// Uses the same downward ray as RefreshPointer and returns the hit object, or null for a free
    /// tile.
    /// </summary>
    public GameObject GetObjectUnderPointer_Block()
    {
        RaycastHit hit;
        Physics.Raycast(this.transform.position + Vector3.up * 1.5f, Vector3.down, out hit, 2f, (int)rayCheckLayer);

        if (hit.collider)
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Outside a drag the area is the single tile under the pointer. During a drag the origin is
    /// the smaller X and Z corner, and the sizes come out positive. From start x = 2 to end x = 0:
    /// tilesX is 3, negated to -3, then multiplied by Sign(-2) = -1, giving 3 with origin x = 0.
    /// </summary>
    public LevelEditor.FillArea GetFillArea()
    {
        LevelEditor.FillArea fillArea = new LevelEditor.FillArea();

        if (!areaDragging)
        {
            fillArea.Set(TilePosition, 1, 1);
        }
        else
        {
            Vector3Int diff = endDragPosition - startDragPosition;
            float tilesX = Mathf.Abs(diff.x) + 1;
            float tilesZ = Mathf.Abs(diff.z) + 1;

            if (diff.x < 0)
            {
                tilesX *= -1;
            }

            if (diff.z < 0)
            {
                tilesZ *= -1;
            }

            Vector3Int finalPos = startDragPosition;

            if (diff.x < 0)
            {
                finalPos.x = endDragPosition.x;
            }

            if (diff.z < 0)
            {
                finalPos.z = endDragPosition.z;
            }

            // Height comes from the pointer's current tile, not from the drag start.
            finalPos.y = TilePosition.y;

            fillArea.Set(finalPos, (int)tilesX * (int)Mathf.Sign(diff.x), (int)tilesZ * (int)Mathf.Sign(diff.z));

            // Also writes the same rectangle into the static LastFillArea.
            LastFillArea.Set(finalPos, (int)tilesX * (int)Mathf.Sign(diff.x), (int)tilesZ * (int)Mathf.Sign(diff.z));
        }

        return fillArea;
    }

    /// <summary>
    /// Wraps to 0..3 in quarter turns: 3 + 1 becomes 0 and 0 - 1 becomes 3. The preview turns 90
    /// degrees per step about Y. The other Rotate methods follow the same pattern.
    /// </summary>
    public void RotateFloor(int dir)
    {
        floorRotation += dir;
        if (floorRotation < 0)
        {
            floorRotation = 3;
        }

        if (floorRotation > 3)
        {
            floorRotation = 0;
        }

        poFloor.localRotation = Quaternion.Euler(Vector3.up * 90 * floorRotation);
    }

    public void RotateCeiling(int dir)
    {
        ceilingRotation += dir;
        if (ceilingRotation < 0)
        {
            ceilingRotation = 3;
        }

        if (ceilingRotation > 3)
        {
            ceilingRotation = 0;
        }

        poCeiling.localRotation = Quaternion.Euler(Vector3.up * 90 * ceilingRotation);
    }

    public void RotateWall(int dir)
    {
        wallRotation += dir;
        if (wallRotation < 0)
        {
            wallRotation = 3;
        }

        if (wallRotation > 3)
        {
            wallRotation = 0;
        }

        poWall.localRotation = Quaternion.Euler(Vector3.up * 90 * wallRotation);
    }

    public void RotateEdge(int dir)
    {
        edgeRotation += dir;
        if (edgeRotation < 0)
        {
            edgeRotation = 3;
        }

        if (edgeRotation > 3)
        {
            edgeRotation = 0;
        }

        poEdge.localRotation = Quaternion.Euler(Vector3.up * 90 * edgeRotation);
    }

    public void RotateWater(int dir)
    {
        waterRotation += dir;
        if (waterRotation < 0)
        {
            waterRotation = 3;
        }

        if (waterRotation > 3)
        {
            waterRotation = 0;
        }

        poWater.localRotation = Quaternion.Euler(Vector3.up * 90 * waterRotation);
    }

    public void RotateFence(int dir)
    {
        // Any fence-family block type other than plain fence turns the corner preview instead.
        if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.fence)
        {
            fenceRotation += dir;
            if (fenceRotation < 0)
            {
                fenceRotation = 3;
            }

            if (fenceRotation > 3)
            {
                fenceRotation = 0;
            }

            poFence.localRotation = Quaternion.Euler(Vector3.up * 90 * fenceRotation);
        }
        else
        {
            fenceCornerRotation += dir;
            if (fenceCornerRotation < 0)
            {
                fenceCornerRotation = 3;
            }

            if (fenceCornerRotation > 3)
            {
                fenceCornerRotation = 0;
            }

            poFenceCorner.localRotation = Quaternion.Euler(Vector3.up * 90 * fenceCornerRotation);
        }
    }

    public EditorGameObject SetObjectTemplate(GameObject objectPrefab)
    {
        lastSelectedObjectPrefab = objectPrefab;

        // Clears the previous preview. Destroy takes effect at the end of the frame, so old
        // children still exist while the new one is created.
        foreach (Transform child in poObject.transform)
        {
            Destroy(child.gameObject);
        }

        GameObject obj = Instantiate(objectPrefab, poObject);

        obj.transform.localPosition = Vector3.zero;

        // Either component can be null if the prefab lacks it; the parameter methods and
        // EditorParameter getters check the template before use.
        template = obj.GetComponent<EditorGameObject>();
        selActor = obj.GetComponent<EditorActor>();

        return template;
    }

    public void SetParameter(int paramId, int param)
    {
        if (template)
        {
            template.SetEditorParameter(paramId, param);
        }
    }

    public void ToggleParameter(int paramId)
    {
        if (template)
        {
            template.ToggleEditorParameter(paramId);
        }
    }

    internal void RoundPosition()
    {
        grid.RoundPlacementPointerPosition();
    }

    /// <summary>
    /// Acts only when the current block type is edge. Children 1 and 2 show cumulatively by the
    /// type's integer value: 1 shows child 1 only, 2 or more shows both, and child 0 is never
    /// changed.
    /// </summary>
    internal void SetEdgeType(LevelEditorDefines.FenceType type)
    {
        if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.edge)
        {
            poEdge.GetChild(1).gameObject.SetActive((int)type >= 1);
            poEdge.GetChild(2).gameObject.SetActive((int)type >= 2);
        }
    }

    /// <summary>
    /// Exactly one of the first three children is active: full shows child 0, half child 1, quart
    /// child 2. Other types hide all three.
    /// </summary>
    internal void SetFloorType(LevelEditorDefines.FloorType type)
    {
        if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.floor)
        {
            poFloor.GetChild(0).gameObject.SetActive(type == LevelEditorDefines.FloorType.full);
            poFloor.GetChild(1).gameObject.SetActive(type == LevelEditorDefines.FloorType.half);
            poFloor.GetChild(2).gameObject.SetActive(type == LevelEditorDefines.FloorType.quart);
        }
    }

    internal void SetCeilingType(LevelEditorDefines.FloorType type)
    {
        if (LevelEditor.GetBlockType() == LevelEditorDefines.BlockType.ceiling)
        {
            poCeiling.GetChild(0).gameObject.SetActive(type == LevelEditorDefines.FloorType.full);
            poCeiling.GetChild(1).gameObject.SetActive(type == LevelEditorDefines.FloorType.half);
            poCeiling.GetChild(2).gameObject.SetActive(type == LevelEditorDefines.FloorType.quart);
        }
    }
}

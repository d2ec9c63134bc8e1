/*
 * Static helpers for the level editor and placement code. They snap positions to the block grid or
 * to an object grid, pack a block position into one integer id, and check whether the pointer is
 * over UI. They also classify GameWall types and LevelEditorDefines block types and convert
 * between the two.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public static class EditorUtil {

    /// <summary>
    /// Rounds each axis to the nearest whole number. Mathf.Round sends .5 to the even neighbour, so
    /// 2.5 becomes 2 and 3.5 becomes 4. The following subtraction of the remainder removes nothing
    /// from values that are already whole.
    /// </summary>
    public static Vector3 GetFixedWallPosition(Vector3 position) {

        position.x = Mathf.Round(position.x);
        position.y = Mathf.Round(position.y);
        position.z = Mathf.Round(position.z);

        position.x -= position.x % 1;
        position.y -= position.y % 1;
        position.z -= position.z % 1;
        return position;
    }

    /// <summary>
    /// Snaps x and z the same way but replaces y with the layer number.
    /// </summary>
    public static Vector3 GetFixedWallPositionEditor(Vector3 position, int layer) {

        position.x = Mathf.Round(position.x);
        position.z = Mathf.Round(position.z);

        position.x -= position.x % 1;
        position.y = layer;
        position.z -= position.z % 1;
        return position;
    }

    /// <summary>
    /// Fences snap exactly like walls.
    /// </summary>
    public static Vector3 GetFixedFencePositionEditor(Vector3 position, int layer) {
        return GetFixedWallPositionEditor(position, layer);
    }

    /// <summary>
    /// Works in hundredths: x and z are rounded to hundredths, then truncated toward zero to a
    /// multiple of the editor's pointer precision. Example with precision 25: 1.37 becomes 137, 137
    /// / 25 = 5 and 5 × 25 = 125, giving 1.25, while -1.37 gives -1.25. A precision of zero makes
    /// the integer division throw.
    /// </summary>
    public static Vector3 GetFixedObjectPositionEditor(Vector3 position, int layer) {

        position.x = Mathf.Round(position.x*100);
        position.z = Mathf.Round(position.z*100);

        int roundedX = Mathf.RoundToInt(position.x);
        int roundedZ = Mathf.RoundToInt(position.z);

        int precision = LevelEditor.GetPointerRoundingPrecision(); 

        roundedX /= precision;
        roundedZ /= precision;
        roundedX *= precision;
        roundedZ *= precision;

        position.x = roundedX / 100f;
        position.z = roundedZ / 100f;
        position.y = layer;
        return position;
    }

    /// <summary>
    /// Puts x and z at the centre of the unit cell that contains them: 2.3 becomes 2.5 and -0.2
    /// becomes -0.5.
    /// </summary>
    public static Vector3 GetFixedWallPositionEditorNEW(Vector3 position, int layer) {

        position.x = Mathf.Floor(position.x) + 0.5f;
        position.y = layer;
        position.z = Mathf.Floor(position.z) + 0.5f;
        return position;
    }

    /// <summary>
    /// Packs a position into y × 16384 + z' × 128 + x', where x' and z' are the rounded values of x
    /// + 63.5 and z + 63.5. Example: (0.5, 1, 0.5) gives 16384 + 64 × 128 + 64 = 24640. Ids stay
    /// distinct while x' and z' fall in 0–127.
    /// </summary>
    public static int GetObjectIdFromPosition(Vector3 position) {
        return (int) (Mathf.Round(position.y) * 128 * 128) + (int) (Mathf.Round(position.z + 64 - 0.5f) * 128) + (int) (Mathf.Round(position.x + 64 - 0.5f));
    }

    /// <summary>
    /// Returns false when the scene has no EventSystem.
    /// </summary>
    public static bool IsPointerOverUIElement() {

        if (EventSystem.current == null) {
            return false;
        }

        return EventSystem.current.IsPointerOverGameObject();
    }

    public static bool IsFenceBlockType(LevelEditorDefines.BlockType blockType) {
        return blockType == LevelEditorDefines.BlockType.fence || blockType == LevelEditorDefines.BlockType.fenceCorner;
    }

    public static bool IsFenceWallType(GameWall.Type wallType) {
        return wallType == GameWall.Type.fence || wallType == GameWall.Type.fenceCorner;
    }

    /// <summary>
    /// edgeBlock is not counted here, while IsEdgeWallType does count GameWall.Type.edgeBlock.
    /// </summary>
    public static bool IsEdgeBlockType(LevelEditorDefines.BlockType blockType) {
        return blockType == LevelEditorDefines.BlockType.edge || blockType == LevelEditorDefines.BlockType.edgeCorner || blockType == LevelEditorDefines.BlockType.edgeU;
    }

    public static bool IsCeilingBlockType(LevelEditorDefines.BlockType blockType) {
        return blockType == LevelEditorDefines.BlockType.ceiling || blockType == LevelEditorDefines.BlockType.ceilingHalf || blockType == LevelEditorDefines.BlockType.ceilingQuart;
    }

    public static bool IsCeilingWallType(GameWall.Type wallType) {
        return wallType == GameWall.Type.ceiling || wallType == GameWall.Type.ceilingHalf || wallType == GameWall.Type.ceilingQuart;
    }

    public static bool IsFloorBlockType(LevelEditorDefines.BlockType blockType) {
        return blockType == LevelEditorDefines.BlockType.floor || blockType == LevelEditorDefines.BlockType.floorHalf || blockType == LevelEditorDefines.BlockType.floorQuart;
    }

    public static bool IsFloorWallType(GameWall.Type wallType) {
        return wallType == GameWall.Type.floor || wallType == GameWall.Type.floorHalf || wallType == GameWall.Type.floorQuart;
    }

    public static bool IsEdgeWallType(GameWall.Type wallType) {
        return wallType == GameWall.Type.edge || wallType == GameWall.Type.edgeL || wallType == GameWall.Type.edgeU || wallType == GameWall.Type.edgeBlock;
    }

    /// <summary>
    /// water maps to liquid and edgeL maps to edgeCorner. Any type without a case, such as last,
    /// falls back to wall.
    /// </summary>
    public static LevelEditorDefines.BlockType WallTypeToBlockType(GameWall.Type wallType) {
        switch (wallType) {
            case GameWall.Type.ceiling:
                return LevelEditorDefines.BlockType.ceiling;
            case GameWall.Type.ceilingHalf:
                return LevelEditorDefines.BlockType.ceilingHalf;
            case GameWall.Type.ceilingQuart:
                return LevelEditorDefines.BlockType.ceilingQuart;
            case GameWall.Type.floor:
                return LevelEditorDefines.BlockType.floor;
            case GameWall.Type.floorHalf:
                return LevelEditorDefines.BlockType.floorHalf;
            case GameWall.Type.floorQuart:
                return LevelEditorDefines.BlockType.floorQuart;
            case GameWall.Type.wall:
                return LevelEditorDefines.BlockType.wall;
            case GameWall.Type.water:
                return LevelEditorDefines.BlockType.liquid;
            case GameWall.Type.fence:
                return LevelEditorDefines.BlockType.fence;
            case GameWall.Type.fenceCorner:
                return LevelEditorDefines.BlockType.fenceCorner;
            case GameWall.Type.edge:
                return LevelEditorDefines.BlockType.edge;
            case GameWall.Type.edgeBlock:
                return LevelEditorDefines.BlockType.edgeBlock;
            case GameWall.Type.edgeL:
                return LevelEditorDefines.BlockType.edgeCorner;
            case GameWall.Type.edgeU:
                return LevelEditorDefines.BlockType.edgeU;
        }

        return LevelEditorDefines.BlockType.wall;
    }

}

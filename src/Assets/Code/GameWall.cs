/*
 * Drives one level block (wall, fence, floor, ceiling, liquid or edge piece) by rewriting its mesh
 * UVs so each face shows one cell of a 32 by 32 texture atlas. The six face tile ids live in
 * sideTiles: indexes 0–3 are the sides and 4–5 are the other two faces. SetTileId only fills that
 * array, and Start then pushes every entry through SetTile. While a level loads, SetTileOnLoad
 * first applies what a tile id implies, such as face animations in TilesAnimator, hurt triggers
 * and passability, and then calls SetTile. Other members handle vertex shading, breaking glass,
 * chunk visibility and active or inactive materials.
 */
using UnityEngine;

public class GameWall : MonoBehaviour {

    public enum Type
    {
        wall,
        fence,
        fenceCorner,
        floor,
        ceiling,
        water,
        edge,
        edgeL,
        edgeU,
        edgeBlock,
        floorHalf,
        floorQuart,
        ceilingHalf,
        ceilingQuart,
        last,
    }

    public enum Size
    {
        full,
        half,
        quart
    }

    public Type type;
    public Size size;
    public MeshRenderer meshRenderer;
    public MeshFilter mesh;
    public BoxCollider boxCollider;
    public MeshCollider meshCollider;
    public Material normalMaterial;
    public Material inactiveMaterial;
    /// <summary>
    /// Size of one atlas cell in UV units, 1/columns and 1/rows. Both are zero until Start sets
    /// them, and SetTile and SetTileFromUv scale every coordinate by them.
    /// </summary>
    private float xFactor;
    private float yFactor;

    /// <summary>
    /// Atlas grid dimensions: tile id n sits in column n % columns and row n / columns, with rows
    /// counted from the top.
    /// </summary>
    private int rows = 32;
    private int columns = 32;
    /// <summary>
    /// Level layer number kept through SetLayer and Layer(). It is separate from the GameObject's
    /// Unity layer, which SetTile may change for tile 352.
    /// </summary>
    private int layer;

    private static int defaultTileId = 16;

    /// <summary>
    /// Shading step applied through vertex colors; ToggleVertexColor keeps it in 0–4.
    /// </summary>
    private int shadeValue;
    /// <summary>
    /// Turned on in SetTileOnLoad once any face is given an animated id, and never cleared in this
    /// class.
    /// </summary>
    private bool containsAnimationTile;
    /// <summary>
    /// Set by SetTileOnLoad for certain tile ids on blocks that are not walls or water, or directly
    /// by SetPassable.
    /// </summary>
    private bool passable = false;
    private bool breakable;
    private bool breakablePassThrough;
    private Chunk targetChunk;
    /// <summary>
    /// True while the renderer uses one of the liquid materials chosen in SetTile. It makes SetTile
    /// and SetTileFromUv map the whole 0–1 texture onto a face instead of an atlas cell.
    /// </summary>
    private bool waterMaterial;

    /// <summary>
    /// Current tile id per face. Entries 0–3 are the four sides and 4–5 are the remaining two
    /// faces, which Start applies second. Side faces start at defaultTileId and the last two faces
    /// start at 66.
    /// </summary>
    private int[] sideTiles = {
        defaultTileId,
        defaultTileId,
        defaultTileId,
        defaultTileId,
        66,
        66,
    };

    public enum WaterType {
        waterDark,
        waterLight,
        sewage,
        lava,
        blood,
        gore,
    }

    public bool ContainsAniamtionTile {
        get {
            return containsAnimationTile;
        }
    }

    /// <summary>
    /// Returns the live array, not a copy, so a caller that changes it alters this wall's recorded
    /// tiles.
    /// </summary>
    public int[] SaveSideTiles {
        get {
            return sideTiles;
        }
    }

    public void SetTargetChunk(Chunk chunk) {
        targetChunk = chunk;
    }

    public bool HasChunk {
        get {
            return (targetChunk != null);
        }
    }

    /// <summary>
    /// A wall with no chunk assigned counts as visible.
    /// </summary>
    public bool IsChunkVisible {
        get {
            if (!targetChunk) {
                return true;
            }

            return targetChunk.IsActive();
        }
    }

    public Chunk Chunk {
        get {
            return targetChunk;
        }
    }

    /// <summary>
    /// World position rounded to the nearest integer on each axis.
    /// </summary>
    public Vector3Int TilePos { get => Vector3Int.RoundToInt(transform.position); private set => Vector3Int.RoundToInt(transform.position); }

    public int ShadeValue {
        get => shadeValue;
    }

    public bool Passable { get => passable; }
    public bool FenceType { get => type == Type.fence || type == Type.fenceCorner; }
    /// <summary>
    /// Relies on enum order: this covers edge, edgeL and edgeU, but not edgeBlock, which follows
    /// them.
    /// </summary>
    public bool EdgeType { get => type >= Type.edge && type <= Type.edgeU; }
    public bool FloorType { get => type == Type.floor || type == Type.floorHalf || type == Type.floorQuart; }
    /// <summary>
    /// True only for a plain floor whose last SetTile picked a liquid material. Half and quarter
    /// floors never qualify.
    /// </summary>
    public bool FloorLiquid { get => type == Type.floor && waterMaterial; }
    public bool CeilingType { get => type == Type.ceiling || type == Type.ceilingHalf || type == Type.ceilingQuart; }
    public bool Breakable { get => breakable; }

    /// <summary>
    /// Only records ids: faces 0–3 get newTileId, and faces 4–5 get newTopTileId, or newTileId when
    /// newTopTileId is -1. The mesh changes only when Start or SetTile applies the entries.
    /// Example: SetTileId(70) makes all six entries 70.
    /// </summary>
    public void SetTileId(int newTileId, int newTopTileId = -1) {
        for (var i = 0; i < 4; i++) {
            sideTiles[i] = newTileId;
        }

        if (newTopTileId == -1) {
            newTopTileId = newTileId;
        }

        sideTiles[4] = newTopTileId;
        sideTiles[5] = newTopTileId;
    }

    /// <summary>
    /// Same live array as SaveSideTiles.
    /// </summary>
    public int[] GetSideTiles() {
        return sideTiles;
    }

    public int Layer() => layer;

    public void SetLayer(int wallLayer) {
        this.layer = wallLayer;
    }

    /// <summary>
    /// Sets the atlas cell size before any UV work and caches the MeshFilter. It then draws the
    /// four sides, followed by the two remaining faces, from sideTiles.
    /// </summary>
    private void Start() {

        xFactor = 1.0f / columns;
        yFactor = 1.0f / rows;
        mesh = GetComponent<MeshFilter>();

        for (var i = 0; i < 4; i++) {
            SetTile(sideTiles[i], i);
        }

        for (var i = 4; i < 6; i++) {
            SetTile(sideTiles[i], i);
        }
    }

    /// <summary>
    /// Turns a breakable glass block into its broken form. Colliders are switched off only when
    /// breakablePassThrough is set, and the meshCollider check allows blocks without one. Every
    /// face then takes side 0's id plus one, which is the next atlas cell to the right (63 wraps to
    /// 64, the start of the next row). A sound plays with pitch between 0.9 and 1.1, and six
    /// particles spawn using the hit normal's x and y scaled by 0.12.
    /// </summary>
    internal void BreakGlass(Vector3 hitNormal) {

        breakable = false;

        if (breakablePassThrough) {
            if (meshCollider) {
                meshCollider.enabled = false;
            }
            this.boxCollider.enabled = false;
        }

        SetTileAllSides(GetTileId(0) + 1);
        SoundPlayer.PlaySoundOnPosition(Game.Sounds.glassWindowBreak, transform.position, 1.0f, Random.Range(0.9f, 1.1f), 15);
        GameUtil.SpawnParticles(Game.Defines.particlesBank.coloredStainedGlass, 6, transform.position, new Vector3(hitNormal.x * 0.12f, hitNormal.y * 0.12f, 0f ));
    }

    /// <summary>
    /// Cycles the shade through 0, 1, 2, 3, 4 and back to 0.
    /// </summary>
    public void ToggleVertexColor() {
        shadeValue++;

        if (shadeValue > 4) {
            shadeValue = 0;
        }

        SetVertexColor(shadeValue);
    }

    /// <summary>
    /// Tints every vertex of the renderer's mesh the same gray, with brightness 1 - 0.1 × shadeStep
    /// and alpha 1, so step 0 is white and step 4 is 0.6. The step is stored afterwards so
    /// ToggleVertexColor continues from it.
    /// </summary>
    public void SetVertexColor(int shadeStep) {

        float offset = 1.0f - shadeStep * 0.1f;
        Color color = new Color(offset, offset, offset, 1);

        var colors = new Color[mesh.mesh.vertexCount];

        color.a = 1;

        for (int i = 0; i < colors.Length; i++)
            colors[i] = color;

        mesh.mesh.colors = colors;
        shadeValue = shadeStep;
    }

    public void SetTileAllSides(int newTileId) {
        for (var i = 0; i < 6; i++) {
            SetTile(newTileId, i);
        }
    }

    /// <summary>
    /// Expects at least six entries; entry i goes to face i.
    /// </summary>
    public void SetTileAllSides(int[] tileIds) {
        for (var i = 0; i < 6; i++) {
            SetTile(tileIds[i], i);
        }
    }

    public int GetTileId(int side) {
        return sideTiles[side];
    }

    /// <summary>
    /// True when a wall or fence (not a fence corner) has tile 88 on any of faces 0–3.
    /// </summary>
    public bool HasFireplaceTile() {

        if (type != Type.wall && type != Type.fence) {
            return false;
        }

        for (var i = 0; i < 4; i++) {
            if (sideTiles[i] == 88) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies a tile id while a level loads and reports through isAnimation whether the id starts
    /// a face animation. Each listed id registers a frame range with TilesAnimator; for example, 88
    /// cycles 88–91 on this face. Tile 88 also spawns a hurt trigger. A fence gets one only for
    /// face 0, centered and turned 90 degrees from the block. Other types get one for faces 0–3,
    /// facing side × 90 degrees plus the block's yaw. SetTile runs last, so its substitutions and
    /// material choice still apply.
    /// </summary>
    public void SetTileOnLoad(int newTileId, int side, ref bool isAnimation) {

        isAnimation = true;

        if (newTileId == 88) {
            if (type == Type.fence) {
                if (side == 0) {
                    Instantiate(Game.Defines.entitiesBank.generalPrefabs.touchHurtCentered, transform.position, Quaternion.Euler(transform.rotation.eulerAngles - Vector3.up * 90.0f));
                }
            } else {
                if (side >= 0 && side <= 3) {
                    Instantiate(Game.Defines.entitiesBank.generalPrefabs.touchHurt, transform.position, Quaternion.Euler(0.0f,(side) * 90 + transform.eulerAngles.y, 0.0f));
                }
            }

            TilesAnimator.AddFaceAnimation(this, side, 88, 91);
        }
        else if (newTileId == 85) {
            TilesAnimator.AddFaceAnimation(this, side, 85, 87);
        }
        else if (newTileId == 93) {
            TilesAnimator.AddFaceAnimation(this, side, 93, 95);
        }
        else if (newTileId == 112) {
            TilesAnimator.AddFaceAnimation(this, side, 112, 115);
        }
        else if (newTileId == 129) {
            TilesAnimator.AddFaceAnimation(this, side, 129, 131);
        }
        else if (newTileId == 132) {
            TilesAnimator.AddFaceAnimation(this, side, 132, 134);
        }
        else if (newTileId == 144) {
            TilesAnimator.AddFaceAnimation(this, side, 144, 146);
        } else if (newTileId == 168) {
            TilesAnimator.AddFaceAnimation(this, side, 168, 169);
        }
        else if (newTileId == 170) {
            TilesAnimator.AddFaceAnimation(this, side, 170, 171);
        }
        else if (newTileId == 187) {
            TilesAnimator.AddFaceAnimation(this, side, 187, 190);
        }
        else if (newTileId == 240) {
            TilesAnimator.AddFaceAnimation(this, side, 240, 245);
        }
        else if (newTileId == 297) {
            TilesAnimator.AddFaceAnimation(this, side, 297, 300);
        }else if (newTileId == 320) {
            TilesAnimator.AddFaceAnimation(this, side, 320, 326);
        }
        else if (newTileId == 544) {
            TilesAnimator.AddFaceAnimation(this, side, 544, 545);
        }
        else if (newTileId == 546)
        {
            TilesAnimator.AddFaceAnimation(this, side, 546, 547);
        }
        else if (newTileId == 693) {
            TilesAnimator.AddFaceAnimation(this, side, 693, 695);
        }
        else if (newTileId == 665) {
            TilesAnimator.AddFaceAnimation(this, side, 665, 667);
        }
        else if (newTileId == 697) {
            TilesAnimator.AddFaceAnimation(this, side, 697, 698);
        } else if (newTileId == 612) {
            TilesAnimator.AddFaceAnimation(this, side, 612, 618);
        }
        else if (newTileId == 408)
        {
            TilesAnimator.AddFaceAnimation(this, side, 408, 410);
        }
        else {
            isAnimation = false;
        }

        // Blocks other than walls and water become passable for any listed id. The flag is never
        // reset here, so one passable face keeps the whole block passable, and the box collider is
        // then switched off and destroyed.
        if (type != Type.wall && type != Type.water) {
            if (newTileId == 57) {
                passable = true;
            }
            if (newTileId == 206) {
                passable = true;
            }
            if (newTileId == 312) {
                passable = true;
            }
            if (newTileId == 355) {
                passable = true;
            }
            if (newTileId == 353) {
                passable = true;
            }
            if (newTileId == 362) {
                passable = true;
            }
            if (newTileId == 489) {
                passable = true;
            }
            if (newTileId == 531) {
                passable = true;
            }
            if (newTileId == 399) {
                passable = true;
            }
            if (newTileId == 400) {
                passable = true;
            }
            if (newTileId == 446) {
                passable = true;
            }
            if (newTileId == 447) {
                passable = true;
            }
            if (newTileId == 493) {
                passable = true;
            }
            if (newTileId == 563) {
                passable = true;
            }
            if (newTileId == 538) {
                passable = true;
            }
            if (newTileId == 539) {
                passable = true;
            }
            if (newTileId == 557) {
                passable = true;
            }
            if (newTileId == 570) {
                passable = true;
            }
            if (newTileId == 590) {
                passable = true;
            }
            if (newTileId == 604) {
                passable = true;
            } if (newTileId == 277 || newTileId == 278) {
                passable = true;
            }

            if (passable) {
                boxCollider.enabled = false;
                Destroy(boxCollider);
            }
        }

        if (isAnimation) {
            containsAnimationTile = true;
        }

        SetTile(newTileId, side);
    }

    /// <summary>
    /// Marks light for tiles 88, 144 and 297 by calling GameUtil.SetLightTexture with value 1. A
    /// fence lights one unit to each side along its right axis, and only for face 0. Any other
    /// type, fence corners included, lights one unit outward from faces 0–3. That direction is
    /// forward rotated by side × 90 degrees plus the block's yaw; for example, side 1 on an
    /// unrotated block points along +x.
    /// </summary>
    public void CheckLight(int tileId, int side) {

        if (tileId == 88 || tileId == 144 || tileId == 297) {
            if (type == Type.fence) {

                if (side == 0) {
                    GameUtil.SetLightTexture(transform.position + transform.right, 1);
                    GameUtil.SetLightTexture(transform.position - transform.right, 1);
                }

            } else if (side >= 0 && side <= 3) {
                Vector3 dir = Quaternion.AngleAxis(side * 90 + transform.eulerAngles.y, Vector3.up) * Vector3.forward;
                GameUtil.SetLightTexture(transform.position + dir, 1);
            }
        }
    }

    /// <summary>
    /// Working copy of the mesh UVs, read from sharedMesh on first use and shared by SetTile and
    /// SetTileFromUv. Each call edits it and writes the whole array back.
    /// </summary>
    private Vector2[] uvs;

    /// <summary>
    /// Works like SetTile but takes the atlas cell's top-left corner directly. It does no size
    /// adjustment, picks no material and leaves sideTiles unchanged, so GetTileId does not reflect
    /// it. Here uv10 is top-right, uv01 bottom-left and uv11 bottom-right.
    /// </summary>
    public void SetTileFromUv(Vector2 uv, int side) {

        float x = uv.x;
        float y = uv.y;

        if (uvs == null) {
            uvs = mesh.sharedMesh.uv;
        }

        Vector2 uv00 = new Vector2(x, y);
        Vector2 uv10 = new Vector2(x + xFactor, y);
        Vector2 uv01 = new Vector2(x, y - yFactor);
        Vector2 uv11 = new Vector2(x + xFactor, y - yFactor);

        if (waterMaterial) {
            uv00 = Vector2.zero;
            uv10 = Vector2.right;
            uv01 = Vector2.up;
            uv11 = Vector2.one;
        }

        // Fence corners use eight UVs per face. The extra points sit half a cell (xFactor × 0.5)
        // in from the left or right edge, and face 0 lists them in a different order from the
        // other faces.
        if (type == Type.fenceCorner) {

            var offset = side * 8; // uv array contains 8 values per side

            if (side == 0) {
                uvs[0 + offset] = uv00 + Vector2.right * (xFactor * 0.5f);
                uvs[1 + offset] = uv00;
                uvs[2 + offset] = uv10;
                uvs[3 + offset] = uv10 - Vector2.right * (xFactor * 0.5f);
                uvs[4 + offset] = uv11;
                uvs[5 + offset] = uv11 - Vector2.right * (xFactor * 0.5f);
                uvs[6 + offset] = uv01 + Vector2.right * (xFactor * 0.5f);
                uvs[7 + offset] = uv01;
            } else {
                uvs[0 + offset] = uv01;
                uvs[1 + offset] = uv01 + Vector2.right * (xFactor * 0.5f);
                uvs[2 + offset] = uv11 - Vector2.right * (xFactor * 0.5f);
                uvs[3 + offset] = uv11;
                uvs[4 + offset] = uv10;
                uvs[5 + offset] = uv10 - Vector2.right * (xFactor * 0.5f);
                uvs[6 + offset] = uv00;
                uvs[7 + offset] = uv00 + Vector2.right * (xFactor * 0.5f);
            }


        }
        else {

            var offset = side * 4; // uv array contains 4 values per side

            // A wall's face 5 gets the cell flipped vertically; every other face keeps the normal
            // order. In this branch, faces past the end of the UV array are skipped.
            if (type == Type.wall && side != 5 || type != Type.wall) {
                if (offset + 3 < uvs.Length) {
                    uvs[0 + offset] = uv11; // bottom right
                    uvs[1 + offset] = uv01; // bottom left
                    uvs[2 + offset] = uv10; // up right
                    uvs[3 + offset] = uv00; // up left
                }
            } else {
                uvs[0 + offset] = uv10; // bottom right
                uvs[1 + offset] = uv00; // bottom left
                uvs[2 + offset] = uv11; // up right
                uvs[3 + offset] = uv01; // up left
            }
        }
        mesh.sharedMesh.uv = uvs;

    }

    /// <summary>
    /// Reads face 0 only; ids 96, 166, 109, 691 and 692 count as liquid.
    /// </summary>
    public bool IsLiquidTile {
        get {
            return sideTiles[0] == 96 || sideTiles[0] == 166 || sideTiles[0] == 109 || sideTiles[0] == 691 || sideTiles[0] == 692;
        }
    }

    /// <summary>
    /// Maps face 0's id to a liquid kind. Any id not listed, liquid or not, yields lava, so the
    /// result is meaningful only together with IsLiquidTile.
    /// </summary>
    public WaterType LiquidType() {
        switch (sideTiles[0]) {
            case 96:
                return GameWall.WaterType.waterDark;
            case 109:
                return GameWall.WaterType.waterLight;
            case 166:
                return GameWall.WaterType.sewage;
            case 691:
                return GameWall.WaterType.blood;
            case 692:
                return GameWall.WaterType.gore;
            default:
                return GameWall.WaterType.lava;
        }
    }

    /// <summary>
    /// Draws one face: records the id in sideTiles, computes its atlas cell and rewrites that
    /// face's UVs. It returns the cell's top-left corner, or Vector2.zero when the face is skipped.
    /// Example with 32 columns: id 70 is column 70 % 32 = 6 and row 70 / 32 = 2, so x = 6/32 =
    /// 0.1875 and y = 1 - 2/32 = 0.9375, and the cell reaches down to y = 0.90625.
    /// </summary>
    public Vector2 SetTile(int newTileId, int side) {

        // Outside the level editor, 352 also moves the parent object to the BlockPlayerPath layer,
        // and both 122 and 352 are drawn and recorded as 511. The editor keeps the original ids.
        if (GameStateManager.CurrentGameState != GameState.Type.levelEditor) {
            if (newTileId == 352) {                
                transform.parent.gameObject.layer = LayerMask.NameToLayer("BlockPlayerPath");
            }

            if (newTileId == 122 || newTileId == 352) {
                newTileId = 511;
            }
        }

        // A plain floor draws only face 0; other faces return without recording the id.
        if (type == Type.floor && side > 0) {
            return Vector2.zero;
        }

        // Water and plain floor blocks pick their material from the id. Listed liquid ids get a
        // liquid material and set waterMaterial, and anything else gets the wall material. This
        // runs before the UV-length checks, so it also happens for faces those checks then skip.
        if (type == Type.water || type == Type.floor) {

            if (newTileId == 92 || newTileId == 96) {
                normalMaterial = Game.Defines.blockMaterials.liquidWater;
                waterMaterial = true;
            }
            else if (newTileId == 166) {
                normalMaterial = Game.Defines.blockMaterials.liquidSewage;
                waterMaterial = true;
            } else if (newTileId == 109) {
                normalMaterial = Game.Defines.blockMaterials.liquidShallowWater;
                waterMaterial = true;
            }
            else if (newTileId == 691) {
                normalMaterial = Game.Defines.blockMaterials.liquidBlood;
                waterMaterial = true;
            } else if (newTileId == 692) {
                normalMaterial = Game.Defines.blockMaterials.liquidGore;
                waterMaterial = true;
            } else {
                normalMaterial = Game.Defines.blockMaterials.wall;
                waterMaterial = false;
            }

            meshRenderer.material = normalMaterial;
        }

        // Faces whose UVs would fall past the end of the mesh's UV array are ignored without
        // recording the id. Each face takes four UVs, or eight for fence corners.
        if (side*4 >= mesh.sharedMesh.uv.Length) {
            return Vector2.zero;
        }

        if (type == Type.fenceCorner && side * 8 >= mesh.sharedMesh.uv.Length) {
            return Vector2.zero;
        }

        var tileId = newTileId;
        if (uvs == null) {
            uvs = mesh.sharedMesh.uv;
        }
        sideTiles[side] = tileId;

        float x = tileId % columns * xFactor;
        float y = 1.0f - newTileId / columns * yFactor;

        var retValue = new Vector2(x, y);

        // uv00 is the top-left corner, uv01 top-right, uv11 bottom-left and uv12 bottom-right.
        Vector2 uv00 = new Vector2(x, y);
        Vector2 uv01 = new Vector2(x+xFactor, y);
        Vector2 uv11 = new Vector2(x, y - yFactor);
        Vector2 uv12 = new Vector2(x + xFactor, y - yFactor);

        // Half and quarter blocks move the bottom edge up half a cell, so they use the upper half.
        // Quarter blocks also move the left edge in half a cell, leaving the upper-right quarter.
        if (size == Size.half || size == Size.quart) {
            uv11.y += yFactor * 0.5f;
            uv12.y += yFactor * 0.5f;

            if (size == Size.quart) {
                uv00.x += xFactor * 0.5f;
                uv11.x += xFactor * 0.5f;
            }

        }

        // With a liquid material, the face maps the full 0–1 texture range instead of one cell.
        if (waterMaterial) {
            uv00 = Vector2.zero;
            uv01 = Vector2.right;
            uv11 = Vector2.up;
            uv12 = Vector2.one;
        }

        if (type == Type.fenceCorner) {

            var offset = side * 8; // uv array contains 8 values per side

            if (side == 0) {
                uvs[0 + offset] = uv00 + Vector2.right * (xFactor * 0.5f);
                uvs[1 + offset] = uv00;
                uvs[2 + offset] = uv01;
                uvs[3 + offset] = uv01 - Vector2.right * (xFactor * 0.5f);
                uvs[4 + offset] = uv12;
                uvs[5 + offset] = uv12 - Vector2.right * (xFactor * 0.5f);
                uvs[6 + offset] = uv11 + Vector2.right * (xFactor * 0.5f);
                uvs[7 + offset] = uv11;
            } else {
                uvs[0 + offset] = uv11;
                uvs[1 + offset] = uv11 + Vector2.right * (xFactor * 0.5f);
                uvs[2 + offset] = uv12 - Vector2.right * (xFactor * 0.5f);
                uvs[3 + offset] = uv12;
                uvs[4 + offset] = uv01;
                uvs[5 + offset] = uv01 - Vector2.right * (xFactor * 0.5f);
                uvs[6 + offset] = uv00;
                uvs[7 + offset] = uv00 + Vector2.right * (xFactor * 0.5f);
            }


        } else {

            var offset = side * 4; // uv array contains 4 values per side

            // Same layout as SetTileFromUv: a wall's face 5 is flipped vertically.
            if (type == Type.wall && side != 5 || type != Type.wall) {
                uvs[0 + offset] = uv12; // bottom right
                uvs[1 + offset] = uv11; // bottom left
                uvs[2 + offset] = uv01; // up right
                uvs[3 + offset] = uv00; // up left
            } else {
                uvs[0 + offset] = uv01; // bottom right
                uvs[1 + offset] = uv00; // bottom left
                uvs[2 + offset] = uv12; // up right
                uvs[3 + offset] = uv11; // up left
            }
        }

        mesh.sharedMesh.uv = uvs;

        return retValue;
    }

    /// <summary>
    /// Switches both colliders and shows inactiveMaterial while inactive. Reactivating restores
    /// normalMaterial, which SetTile may have replaced with a liquid material.
    /// </summary>
    public void SetActive(bool active) {
        boxCollider.enabled = active;
        meshCollider.enabled = active;
        meshRenderer.material = active ? normalMaterial : inactiveMaterial;
    }

    /// <summary>
    /// Removes the parent GameObject, which takes this block and the parent's other children with
    /// it.
    /// </summary>
    public void Destroy() {
        Destroy(transform.parent.gameObject);
    }

    /// <summary>
    /// Only sets the flag; unlike SetTileOnLoad, it leaves the box collider untouched.
    /// </summary>
    internal void SetPassable(bool value) {
        passable = value;
    }
}

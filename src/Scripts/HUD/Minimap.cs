/*
 * Draws a tile-based minimap for a level with seven height layers, using three stacked textures
 * per layer: a base map, a hidden layer for markers and secrets, and a fog layer. Level code
 * records tiles through the tile-setting calls, and GenerateMap then paints them. While playing,
 * Update casts a fan of rays from the player each frame and clears fog on the tiles they cross.
 * Which tiles have been revealed is kept as a 128x128 string of '0'/'1' characters for saving and
 * loading. Static entry points reach the single instance that Start assigns, so they need Start to
 * have run first.
 */
using LevelEditorDefines;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    #region Data
    /// <summary>
    /// 128 tiles across, at 4x4 pixels per tile, gives 512 pixels; HALF_TEX_SIZE recenters
    /// positions around the texture middle.
    /// </summary>
    private static readonly int TEX_SIZE = 512;
    private static readonly int HALF_TEX_SIZE = TEX_SIZE / 2;
    private static Minimap instance = null;

    public RawImage minimapImage = null;
    public RawImage minimapHiddenImage = null;
    public RawImage minimapFogImage = null;
    public Texture2D minimapSprite = null;
    /// <summary>
    /// The three texture arrays are indexed by layer, where layer = rounded world height + 3, so
    /// index 3 is world y 0. The three RawImages show the entry for the current layer.
    /// </summary>
    private Texture2D[] minimapTexture = new Texture2D[7];
    private Texture2D[] minimapHiddenTexture = new Texture2D[7];
    private Texture2D[] minimapFogTexture = new Texture2D[7];
    public Image imgPlayer = null;
    public RectTransform playerHolder = null;
    public float playerBlinkInterval = 0.35f;
    public Animator animator = null;
    public RectTransform mapMain = null;
    public TextMeshProUGUI labelSecrets = null;
    public TextMeshProUGUI labelEnemies = null;
    public TextMeshProUGUI labelLoot = null;
    public Transform waypointsRoot = null;

    [Header("Sprites")]
    public Sprite sWall = null;
    public Sprite sGround = null;
    public Sprite sPassage = null;
    public Sprite sPassageOpened = null;
    public Sprite sFenceH, sFenceV, sFenceCornerTL, sFenceCornerTR, sFenceCornerBL, sFenceCornerBR = null;
    public Sprite sHole = null;
    public Sprite sDoorV, sDoorH = null;
    public Sprite sDoorVopened, sDoorHopened = null;
    public Sprite sSecret = null;
    public Sprite sExit = null;
    public Sprite sBarrierBlue, sBarrierGreen, sBarrierRed, sBarrierBlueV, sBarrierGreenV, sBarrierRedV = null;
    public Sprite sWater = null;

    [Header("Colors")]
    public Color treasureChestColor = Color.red;
    public Color colorDoorGold = Color.white;
    public Color colorDoorSilver = Color.white;
    public Color colorDoorBronze = Color.white;


    /// <summary>
    /// Each array holds the pixels read from one sprite rect of minimapSprite. Tiles are painted as
    /// 4x4 blocks, which take 16 colors, so these rects are expected to be 4x4.
    /// </summary>
    private Color[]
            cWall,
            cGround,
            cPassage,
            cPassageExplored,
            cFenceH,
            cFenceV,
            cFenceCornerTL,
            cFenceCornerTR,
            cFenceCornerBL,
            cFenceCornerBR,
            cHole,
            cDoorH,
            cDoorV,
            cDoorHopened,
            cDoorVopened,
            cSecret,
            cExit,
            cBarrierGreen,
            cBarrierBlue,
            cBarrierRed,
            cBarrierGreenV,
            cBarrierBlueV,
            cBarrierRedV,
            cWater;

    /// <summary>
    /// Sixteen clear pixels, written over a tile's 4x4 block of the fog texture to cut a hole that
    /// shows the map underneath.
    /// </summary>
    private Color[] cTransparent = new Color[16];
    private Color[] cBaseTile = new Color[16];
    private Color[] cBaseCenter = new Color[4];
    private Color baseColor = Color.black;
    private Color solidColor = Color.white;
    public Color solidLightColor = Color.white;
    /// <summary>
    /// Indexed [layer, x, y], where x and y are world x and z shifted by +64 into the range 0..127.
    /// </summary>
    private MinimapTile[,,] tiles = new MinimapTile[LevelEditorDefines.Defines.MaxLayers, 128, 128];

    public bool Shown
    {
        get { return shown; }
    }

    private List<RectTransform> freeWaypoints = new List<RectTransform>();
    private List<RectTransform> takenWaypoints = new List<RectTransform>();
    private List<Vector3> waypointPositions = new List<Vector3>();
    #endregion

    /// <summary>
    /// Set each Update from the rounded world position plus 64.
    /// </summary>
    private Vector2Int playerTilePos = Vector2Int.one * 1000;
    /// <summary>
    /// One character per tile, at index x + y*128, where '1' means revealed; it carries no layer,
    /// so it is shared by all seven layers.
    /// </summary>
    private char[] saveString = new char[128 * 128];
    private float timerPlayerBlink = 0f;
    /// <summary>
    /// Layer 3 is world height 0.
    /// </summary>
    private int currentLayer = 3;
    private bool shown = false;

    /// <summary>
    /// Starts at -1 so the first Show always writes the secrets label.
    /// </summary>
    private int secretsFound = -1;
    private PlayerController player = null;
    private const int rayCount = 10;
    /// <summary>
    /// Points just in front of where each reveal ray stopped, refreshed every frame;
    /// RandomScanLocation hands one of them out.
    /// </summary>
    private Vector3[] scanLoctions = new Vector3[rayCount];

    public enum PixelType
    {
        white = -1,
        treasureChestGold,
    }

    /// <summary>
    /// found marks a tile already seen by a reveal ray. extra holds a door's key type, or -1 for
    /// none.
    /// </summary>
    private struct MinimapTile
    {
        public TileType type;
        public int rotation;
        public bool found;
        public int extra;
    }

    public enum TileType
    {
        empty = 0,
        ground,
        hole,
        wall,
        fence,
        fenceCorner,
        door,
        passage,
        secret,
        exit,
        passageExplored,
        doorOpened,
        barrierRed,
        barrierGreen,
        barrierBlue,
        water,
    }

    #region INITIALIZATION
    /// <summary>
    /// Creates all 21 textures with point filtering so that 4x4 tile blocks stay sharp when scaled.
    /// cBaseCenter is filled here with baseColor's initial black, since Start reads the real base
    /// color later.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < 16; i++)
        {
            cTransparent[i] = Color.clear;
        }
        for (int i = 0; i < 4; i++)
        {
            cBaseCenter[i] = baseColor;
        }
        for (int i = 0; i < 16; i++)
        {
            cBaseTile[i] = baseColor;
        }
        for (int i = 0; i < 7; i++)
        {
            minimapTexture[i] = new Texture2D(TEX_SIZE, TEX_SIZE);
            minimapTexture[i].filterMode = FilterMode.Point;
            minimapImage.texture = minimapTexture[i];

            minimapHiddenTexture[i] = new Texture2D(TEX_SIZE, TEX_SIZE);
            minimapHiddenTexture[i].filterMode = FilterMode.Point;
            minimapHiddenImage.texture = minimapHiddenTexture[i];

            minimapFogTexture[i] = new Texture2D(TEX_SIZE, TEX_SIZE);
            minimapFogTexture[i].filterMode = FilterMode.Point;
            minimapFogImage.texture = minimapFogTexture[i];
        }
    }

    /// <summary>
    /// Copies the pixels under the sprite's rect in the minimapSprite atlas into colors. It does
    /// the same thing as the GetPixels lines written out in Start.
    /// </summary>
    private void SetPixelColors(ref Color[] colors, ref Sprite sprite)
    {
        colors = minimapSprite.GetPixels((int)sprite.rect.x, (int)sprite.rect.y, (int)sprite.rect.width, (int)sprite.rect.height);
    }

    /// <summary>
    /// Reads every tile pattern from the atlas, which must be a readable texture for GetPixels to
    /// work. It then fills each base and fog texture with baseColor and each hidden texture with
    /// clear, so every layer starts fully fogged.
    /// </summary>
    void Start()
    {
        instance = this;
        cWall = minimapSprite.GetPixels((int)sWall.rect.x, (int)sWall.rect.y, (int)sWall.rect.width, (int)sWall.rect.height);
        cGround = minimapSprite.GetPixels((int)sGround.rect.x, (int)sGround.rect.y, (int)sGround.rect.width, (int)sGround.rect.height);
        cWater = minimapSprite.GetPixels((int)sWater.rect.x, (int)sWater.rect.y, (int)sWater.rect.width, (int)sWater.rect.height);
        cPassage = minimapSprite.GetPixels((int)sPassage.rect.x, (int)sPassage.rect.y, (int)sPassage.rect.width, (int)sPassage.rect.height);
        cPassageExplored = minimapSprite.GetPixels((int)sPassageOpened.rect.x, (int)sPassageOpened.rect.y, (int)sPassageOpened.rect.width, (int)sPassageOpened.rect.height);
        cFenceH = minimapSprite.GetPixels((int)sFenceH.rect.x, (int)sFenceH.rect.y, (int)sFenceH.rect.width, (int)sFenceH.rect.height);
        cFenceV = minimapSprite.GetPixels((int)sFenceV.rect.x, (int)sFenceV.rect.y, (int)sFenceV.rect.width, (int)sFenceV.rect.height);
        cDoorH = minimapSprite.GetPixels((int)sDoorH.rect.x, (int)sDoorH.rect.y, (int)sDoorH.rect.width, (int)sDoorH.rect.height);
        cDoorV = minimapSprite.GetPixels((int)sDoorV.rect.x, (int)sDoorV.rect.y, (int)sDoorV.rect.width, (int)sDoorV.rect.height);
        cDoorHopened = minimapSprite.GetPixels((int)sDoorHopened.rect.x, (int)sDoorHopened.rect.y, (int)sDoorHopened.rect.width, (int)sDoorHopened.rect.height);
        cDoorVopened = minimapSprite.GetPixels((int)sDoorVopened.rect.x, (int)sDoorVopened.rect.y, (int)sDoorVopened.rect.width, (int)sDoorVopened.rect.height);
        cBarrierBlue = minimapSprite.GetPixels((int)sBarrierBlue.rect.x, (int)sBarrierBlue.rect.y, (int)sBarrierBlue.rect.width, (int)sBarrierBlue.rect.height);
        cBarrierGreen = minimapSprite.GetPixels((int)sBarrierGreen.rect.x, (int)sBarrierGreen.rect.y, (int)sBarrierGreen.rect.width, (int)sBarrierGreen.rect.height);
        cBarrierRed = minimapSprite.GetPixels((int)sBarrierRed.rect.x, (int)sBarrierRed.rect.y, (int)sBarrierRed.rect.width, (int)sBarrierRed.rect.height);
        cBarrierBlueV = minimapSprite.GetPixels((int)sBarrierBlueV.rect.x, (int)sBarrierBlueV.rect.y, (int)sBarrierBlueV.rect.width, (int)sBarrierBlueV.rect.height);
        cBarrierGreenV = minimapSprite.GetPixels((int)sBarrierGreenV.rect.x, (int)sBarrierGreenV.rect.y, (int)sBarrierGreenV.rect.width, (int)sBarrierGreenV.rect.height);
        cBarrierRedV = minimapSprite.GetPixels((int)sBarrierRedV.rect.x, (int)sBarrierRedV.rect.y, (int)sBarrierRedV.rect.width, (int)sBarrierRedV.rect.height);
        SetPixelColors(ref cSecret, ref sSecret);
        SetPixelColors(ref cExit, ref sExit);
        SetPixelColors(ref cFenceCornerTL, ref sFenceCornerTL);
        SetPixelColors(ref cFenceCornerTR, ref sFenceCornerTR);
        SetPixelColors(ref cFenceCornerBL, ref sFenceCornerBL);
        SetPixelColors(ref cFenceCornerBR, ref sFenceCornerBR);
        cHole = minimapSprite.GetPixels((int)sHole.rect.x, (int)sHole.rect.y, (int)sHole.rect.width, (int)sHole.rect.height);

        // The base and solid colors are sampled from fixed pixels of the atlas instead of being
        // set in the inspector.
        baseColor = minimapSprite.GetPixel(31, 0);
        solidColor = minimapSprite.GetPixel(0, 31);
        for (int i = 0; i < 7; i++)
        {
            FillTexture(minimapTexture[i], baseColor);
            FillTexture(minimapHiddenTexture[i], Color.clear);
            FillTexture(minimapFogTexture[i], baseColor);
        }

        player = Level.GetPlayer(0);

        // Marks every tile as unrevealed, so a save taken before any exploration is 16384 '0'
        // characters.
        for (int i = 0; i < saveString.Length; i++)
        {
            saveString[i] = '0';
        }

        // Every child of waypointsRoot becomes a pooled waypoint marker that SetWaypoint can take.
        foreach (Transform t in waypointsRoot)
        {
            freeWaypoints.Add(t.GetComponent<RectTransform>());
        }
    }
    #endregion

    #region SAVE & LOAD
    /// <summary>
    /// Disables the fog image itself. Because that one image shows whichever layer is current, fog
    /// disappears on every layer.
    /// </summary>
    internal static void RevealAll()
    {
        instance.minimapFogImage.enabled = false;
    }

    /// <summary>
    /// Moves the hidden image to the fog image's position among its siblings. UI draws later
    /// siblings on top, so this changes which of the two covers the other.
    /// </summary>
    internal static void RevealSecrets()
    {
        instance.minimapHiddenImage.transform.SetSiblingIndex(instance.minimapFogImage.transform.GetSiblingIndex());
    }

    /// <summary>
    /// Writes all 262,144 pixels on the CPU side and uploads them once with a single Apply at the
    /// end.
    /// </summary>
    void FillTexture(Texture2D texture, Color color)
    {
        for (int i = 0; i < TEX_SIZE; i++)
        {
            for (int j = 0; j < TEX_SIZE; j++)
            {
                texture.SetPixel(i, j, color);
            }
        }
        texture.Apply();
    }

    public static string GetSaveString()
    {
        return new string(instance.saveString);
    }

    /// <summary>
    /// For each '1', reveals that tile on all seven layers. For example, index 130 gives x = 130 %
    /// 128 = 2 and y = 130 / 128 = 1. Fog textures are uploaded once after the loop, not once per
    /// tile.
    /// </summary>
    internal static void RevealFromSaveString(string objs)
    {
        instance.saveString = objs.ToCharArray();
        for (int i = 0; i < objs.Length; i++)
        {
            instance.saveString[i] = objs[i];
            if (objs[i] == '1')
            {
                for (int j = 0; j < 7; j++)
                    instance.RevealTile(i % 128, i / 128, j);
            }
        }
        for (int j = 0; j < 7; j++)
            instance.minimapFogTexture[j].Apply();
    }
    #endregion

    #region UPDATE
    /// <summary>
    /// Values outside 0..6 are ignored, so PageUp on layer 6 does nothing. It switches the three
    /// images to that layer's textures and updates each waypoint's up and down indicators.
    /// </summary>
    void SetCurrentLayer(int layer)
    {
        if (layer < 0) return;
        if (layer > 6) return;

        currentLayer = layer;

        minimapImage.texture = minimapTexture[currentLayer];
        minimapHiddenImage.texture = minimapHiddenTexture[currentLayer];
        minimapFogImage.texture = minimapFogTexture[currentLayer];

        for (int i = 0; i < takenWaypoints.Count; i++)
        {
            var wp = takenWaypoints[i];
            var pos = waypointPositions[i];
            // Converts the layer back to world height. On layer 3 (height 0), a waypoint at y =
            // 1.2 floors to 1 and activates child 0 (above); one at y = -0.5 floors to -1 and
            // activates child 1 (below).
            float wpHeight = (float)layer - 3;
            float wpLayer = Mathf.FloorToInt(pos.y);
            wp.GetChild(0).gameObject.SetActive(wpLayer > wpHeight);
            wp.GetChild(1).gameObject.SetActive(wpLayer < wpHeight);
        }
    }

    /// <summary>
    /// Runs in this order: change layer from keyboard input, reveal around the player, blink the
    /// player icon, then place and rotate the icon and scroll the map so the player stays centered.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.PageDown)) SetCurrentLayer(currentLayer - 1);
        if (Input.GetKeyDown(KeyCode.PageUp)) SetCurrentLayer(currentLayer + 1);

        Vector3Int playerPos = Vector3Int.RoundToInt(player.transform.position);
        playerTilePos = Vector2Int.zero;
        playerTilePos.x = playerPos.x + 64;
        playerTilePos.y = playerPos.z + 64;
        RevealTilesAroundPlayer();

        timerPlayerBlink += Time.deltaTime;
        if (timerPlayerBlink >= playerBlinkInterval)
        {
            imgPlayer.enabled = !imgPlayer.enabled;
            timerPlayerBlink = 0f;
        }

        // scaling reference math
        float x = player.transform.position.x + 64;
        float y = player.transform.position.z + 64;

        //divide by max size
        x /= 128;
        y /= 128;

        // World x = 0 gives (0 + 64) / 128 = 0.5, and 0.5 * 512 - 256 = 0, so the world origin
        // sits at the center of the image.
        playerHolder.anchoredPosition = new Vector2(x * TEX_SIZE - HALF_TEX_SIZE, y * TEX_SIZE - HALF_TEX_SIZE);

        float angle = player.transform.eulerAngles.y;
        // Negated because positive UI rotation about z turns counterclockwise, while positive yaw
        // turns clockwise when seen from above.
        imgPlayer.rectTransform.localRotation = Quaternion.Euler(Vector3.forward * angle * -1);

        Vector3 scale = minimapImage.rectTransform.localScale;
        // Moves the map opposite to the player holder, scaled by the map's own scale, so the
        // player's spot stays at the viewport center.
        minimapImage.rectTransform.anchoredPosition = new Vector2(-playerHolder.anchoredPosition.x*scale.x, -playerHolder.anchoredPosition.y * scale.y);
    }

    /// <summary>
    /// Overwrites the inner 2x2 pixels of a tile with cBaseCenter and uploads the texture right
    /// away. For example, tile (0, 0) becomes pixels 257..258 on both axes.
    /// </summary>
    public void ClearTileCenter(int x, int y, int layer)
    {
        x += 64;
        y += 64;
        minimapTexture[layer].SetPixels(x * 4 + 1, y * 4 + 1, 2, 2, cBaseCenter);
        minimapTexture[layer].Apply();
    }

    /// <summary>
    /// Takes world tile coordinates. A layer outside 0..6 is logged and clamped, and a tile outside
    /// the grid is dropped silently. The tile is recorded with found reset, painted into the base
    /// texture, and uploaded at once, so a change during play shows without a full GenerateMap.
    /// </summary>
    public void SetTileAndApply(int x, int y, int layer, TileType tileType, int rotation = 0)
    {
        x += 64;
        y += 64;

        if (layer < 0 || layer > 6)
        {
            Debug.LogWarning("Layer out of bounds 0-6 (" + layer + ")");
        }
        layer = Mathf.Clamp(layer, 0, 6);

        if (x < 0 || x >= 128) return;
        if (y < 0 || y >= 128) return;

        _SetTile(x, y, layer, tileType, rotation);
        SetPixelsFromTile(ref tiles[layer, x, y], x, y, layer);
        minimapTexture[layer].Apply();
    }

    /// <summary>
    /// Paints one pixel onto the hidden texture at the rounded position times 4, one pixel up. For
    /// example, x = -64 maps to pixel column 0.
    /// </summary>
    public static void PaintPixel(float x, float y, int layer, PixelType type)
    {
        x += 64;
        y += 64;

        Color c = Color.white;
        if (type == PixelType.treasureChestGold) { c = instance.treasureChestColor; }

        instance.minimapHiddenTexture[layer].SetPixel(
            Mathf.RoundToInt((float)x * 4),
            Mathf.RoundToInt((float)y * 4) + 1,
            c);
        instance.minimapHiddenTexture[layer].Apply();
    }

    /// <summary>
    /// Stamps a full 4x4 pattern onto the hidden texture, not the base map, so it stays under the
    /// hidden layer's draw order.
    /// </summary>
    public static void PaintTile(int x, int y, int layer, TileType tileType, int rotation = 0)
    {
        x += 64;
        y += 64;

        Color[] colors = instance.GetPixelsFromType(tileType, rotation);
        instance.minimapHiddenTexture[layer].SetPixels(x * 4, y * 4, 4, 4, colors);
        instance.minimapHiddenTexture[layer].Apply();
    }

    /// <summary>
    /// Records the key type in extra, which SetPixelsFromTile later turns into the door's colored
    /// center. It only records the tile; nothing is painted until GenerateMap runs.
    /// </summary>
    public void SetDoorTile(int x, int y, int layer, int rotation, KeyType keyType)
    {
        _SetTile(x + 64, y + 64, layer, TileType.door, rotation, (int)keyType);
    }

    public static void ClearMinimapTileCenter(int x, int y, int layer)
    {
        instance.ClearTileCenter(x, y, layer);
    }
    public static void SetMinimapTile(int x, int y, int layer, TileType tileType, int rotation = 0)
    {
        instance.SetTileAndApply(x, y, layer, tileType, rotation);
    }

    /// <summary>
    /// Records the tile only; GenerateMap paints it later.
    /// </summary>
    public void SetTile(int x, int y, int layer, TileType tileType, int rotation)
    {
        _SetTile(x + 64, y + 64, layer, tileType, rotation);
    }

    /// <summary>
    /// Expects coordinates already shifted into 0..127 and ignores any outside that range. Every
    /// call resets found, so a rewritten tile has to be seen again by a reveal ray.
    /// </summary>
    void _SetTile(int x, int y, int layer, TileType tileType, int rotation, int extra = -1)
    {
        if (x < 0 || y < 0 || x >= 128 || y >= 128) return;
        tiles[layer, x, y].type = tileType;
        tiles[layer, x, y].rotation = rotation;
        tiles[layer, x, y].found = false;
        tiles[layer, x, y].extra = extra;
    }

    bool IsWall(int x, int y, int layer)
    {
        return IsTile(TileType.wall, x, y, layer);
    }

    /// <summary>
    /// Reports false outside the grid, so edge tiles count as having no wall beyond the border.
    /// </summary>
    bool IsTile(TileType type, int x, int y, int layer)
    {
        if (x < 0 || y < 0 || x >= 128 || y >= 128)
            return false;
        return tiles[layer, x, y].type == type;
    }

    bool IsGround(int x, int y, int layer)
    {
        return IsTile(TileType.ground, x, y, layer);
    }

    /// <summary>
    /// Paints every non-empty tile on all seven layers, then adds single-pixel corner shaping. A
    /// wall with exactly two wall neighbours forming an L gets its outer corner cut to baseColor.
    /// For example, a wall at (10, 10) with walls at k-1 and i+1 only gets pixel (40, 43) cleared.
    /// A ground tile between two such walls gets its inner corner pixel set to solidColor. Finally
    /// the viewed texture is reset to layer 3.
    /// </summary>
    public void GenerateMap()
    {
        for (int j = 0; j < 7; j++)
        {
            for (int i = 0; i < 128; i++)
            {
                for (int k = 0; k < 128; k++)
                {
                    var tile = tiles[j, i, k].type;
                    if (tile != TileType.empty)
                    {
                        SetPixelsFromTile(ref tiles[j, i, k], i, k, j);

                        if (tile == TileType.wall)
                        {
                            bool wallUp = IsWall(i, k - 1, j),
                                 wallRight = IsWall(i + 1, k, j),
                                 wallDown = IsWall(i, k + 1, j),
                                 wallLeft = IsWall(i - 1, k, j);

                            //convex corners
                            if (wallUp && wallRight && !wallLeft && !wallDown)
                            {
                                minimapTexture[j].SetPixel(i * 4, k * 4 + 3, baseColor);
                            }

                            if (wallUp && wallLeft && !wallRight && !wallDown)
                            {
                                minimapTexture[j].SetPixel(i * 4 + 3, k * 4 + 3, baseColor);
                            }

                            if (wallDown && wallRight && !wallLeft && !wallUp)
                            {
                                minimapTexture[j].SetPixel(i * 4, k * 4, baseColor);
                            }

                            if (wallDown && wallLeft && !wallRight && !wallUp)
                            {
                                minimapTexture[j].SetPixel(i * 4 + 3, k * 4, baseColor);
                            }
                        }
                        else if (tile == TileType.ground)
                        {
                            //concave corners
                            //Solid
                            if (IsWall(i, k - 1, j) && IsWall(i - 1, k, j) && !IsWall(i + 1, k, j) && !IsWall(i, k + 1, j))
                            {
                                minimapTexture[j].SetPixel(i * 4, k * 4, solidColor);
                            }

                            if (IsWall(i, k - 1, j) && IsWall(i + 1, k, j) && !IsWall(i - 1, k, j) && !IsWall(i, k + 1, j))
                            {
                                minimapTexture[j].SetPixel(i * 4 + 3, k * 4, solidColor);
                            }

                            if (IsWall(i, k + 1, j) && IsWall(i - 1, k, j) && !IsWall(i + 1, k, j) && !IsWall(i, k - 1, j))
                            {
                                minimapTexture[j].SetPixel(i * 4, k * 4 + 3, solidColor);
                            }

                            if (IsWall(i, k + 1, j) && IsWall(i + 1, k, j) && !IsWall(i - 1, k, j) && !IsWall(i, k - 1, j))
                            {
                                minimapTexture[j].SetPixel(i * 4 + 3, k * 4 + 3, solidColor);
                            }
                        }
                    }

                }
            }

            // Reads the whole layer and writes it back before Apply uploads the layer.
            Color[] c = minimapTexture[j].GetPixels(0, 0, TEX_SIZE, TEX_SIZE);
            minimapTexture[j].SetPixels(0, 0, 512, 512, c);
            minimapTexture[j].Apply();
        }
        minimapImage.texture = minimapTexture[3];
    }

    /// <summary>
    /// Works in grid coordinates 0..127. A tile whose block would reach pixel 512 is skipped, so
    /// indices 0..126 are accepted. It marks the shared save string but does not upload; callers
    /// Apply the fog texture afterwards.
    /// </summary>
    private void RevealTile(int x, int y, int layer)
    {
        int xx = x * 4;
        int yy = y * 4;

        if (xx < 0 || yy < 0) return;

        if (xx + 4 >= 512) return;
        if (yy + 4 >= 512) return;

        minimapFogTexture[layer].SetPixels(xx, yy, 4, 4, cTransparent);
        saveString[x + y * 128] = '1';
    }


    /// <summary>
    /// The first matching case wins. Fences with rotation 0 or 2 are vertical, and 1 or 3
    /// horizontal. Corners use 0..3 for TL, TR, BL, BR. Doors accept only rotations 0 (vertical)
    /// and 1 (horizontal). Barriers use the plain sprite for rotation 0 and the V sprite for any
    /// other rotation. Anything unmatched, including empty or a door with rotation 2, is drawn as
    /// ground.
    /// </summary>
    private Color[] GetPixelsFromType(TileType type, int rotation)
    {
        if (type == TileType.wall) { return cWall; }

        if (type == TileType.fence)
        { if (rotation == 0 || rotation == 2) { return cFenceV; } }

        if (type == TileType.fence)
        { if (rotation == 1 || rotation == 3) { return cFenceH; } }

        if (type == TileType.fenceCorner && rotation == 0) { return cFenceCornerTL; }
        if (type == TileType.fenceCorner && rotation == 1) { return cFenceCornerTR; }
        if (type == TileType.fenceCorner && rotation == 2) { return cFenceCornerBL; }
        if (type == TileType.fenceCorner && rotation == 3) { return cFenceCornerBR; }

        if (type == TileType.water) { return cWater; }
        if (type == TileType.passage) { return cPassage; }
        if (type == TileType.passageExplored) { return cPassageExplored; }
        if (type == TileType.hole) { return cHole; }

        if (type == TileType.door && rotation == 0) { return cDoorV; }
        if (type == TileType.door && rotation == 1) { return cDoorH; }

        if (type == TileType.doorOpened && rotation == 0) { return cDoorVopened; }
        if (type == TileType.doorOpened && rotation == 1) { return cDoorHopened; }

        if (type == TileType.secret) { return cSecret; }
        if (type == TileType.exit) { return cExit; }
        if (type == TileType.barrierBlue) { if (rotation == 0) return cBarrierBlue; else return cBarrierBlueV; }
        if (type == TileType.barrierGreen) { if (rotation == 0) return cBarrierGreen; else return cBarrierGreenV; }
        if (type == TileType.barrierRed) { if (rotation == 0) return cBarrierRed; else return cBarrierRedV; }


        return cGround;
    }

    private void SetPixelsFromTile(ref MinimapTile tile, int x, int y, int layer)
    {
        Color[] c = GetPixelsFromType(tile.type, tile.rotation);
        minimapTexture[layer].SetPixels(x * 4, y * 4, 4, 4, c);

        // A key type of 0 gives bronze, 1 gives silver, and any other non-negative value gives
        // gold. The color fills the inner 2x2 pixels of the door tile.
        if (tile.type == TileType.door)
        {
            if (tile.extra >= 0)
            { //locked door
                Color localColor = colorDoorGold;
                if (tile.extra == 0)
                    localColor = colorDoorBronze;
                else if (tile.extra == 1)
                    localColor = colorDoorSilver;

                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        minimapTexture[layer].SetPixel(x * 4 + i + 1, y * 4 + j + 1, localColor);
                    }
                }
            }
        }

        // About 40% of ground tiles get one light speckle on an inner pixel; Random.Range(1, 3)
        // yields 1 or 2. Repainting a ground tile therefore changes its speckle.
        if (tile.type == TileType.ground)
        {
            if (Random.value < 0.4f)
            {
                minimapTexture[layer].SetPixel(x * 4 + Random.Range(1, 3), y * 4 + Random.Range(1, 3), solidLightColor);
            }
        }
    }

    private int PlayerLayer
    {
        // For example, a height of -0.4 rounds to 0, giving layer 3.
        get { return Mathf.RoundToInt(player.transform.position.y) + 3; }
    }

    /// <summary>
    /// Does nothing if the state would not change. It always jumps the view to the player's layer.
    /// On hide, it shows the divine meter again only when the player's divine power is full.
    /// </summary>
    public void Show(bool show)
    {
        if (show == Shown) return;

        Hud.ShowCrosshair(!show);

        SetCurrentLayer(PlayerLayer);

        if (show)
        {
            Hud.ShowDivineMeter(false);
        }
        else
        {
            if (player.Inventory.DivinePowerFull)
            {
                Hud.ShowDivineMeter(true);
            }
        }
        if (show)
        {
            animator.Play("show");
        }
        else
        {
            if (!show) animator.Play("hide");
        }
        shown = show;

        // Rewrites the secrets label only when the count has changed since it was last written,
        // while the enemy and loot labels are rebuilt on every show.
        if (secretsFound != Level.SecretAreasFound)
        {
            secretsFound = Level.SecretAreasFound;
            labelSecrets.text = "Secrets: " + Level.SecretAreasFound + "/" + Level.SecretAreasAll;
        }
        if (show)
        {
            labelEnemies.text = "Enemies: " + Level.EnemiesKilled + "/" + Level.EnemiesAll;
            int bloot = Level.BonusLootFoundPercent;
            labelLoot.text = "Loot: " + bloot + "%";
        }
    }

    /// <summary>
    /// Steps one unit at a time from p1 toward p2 on p1's layer, revealing and marking each tile it
    /// lands on. It stops at the first wall, so that wall is revealed but nothing behind it. For
    /// example, with p2 five units away, it visits the tiles at 1 through 5 units out.
    /// </summary>
    void RevealBetweenPoints(Vector3 p1, Vector3 p2)
    {
        int distance = Mathf.RoundToInt((p1 - p2).magnitude);
        Vector3 direction = (p2 - p1).normalized;
        int layer = Mathf.RoundToInt(p1.y) + 3;
        for (int i = 0; i < distance; i++)
        {
            Vector3Int pos = Vector3Int.RoundToInt(p1 + direction * (i + 1)) + new Vector3Int(64, 0, 64);
            RevealTile(pos.x, pos.z, layer);

            //reveal wall - no distance transference
            if (pos.x < 128 && pos.z < 128 && pos.x >= 0 && pos.z >= 0)
            {
                tiles[layer, pos.x, pos.z].found = true;
                if (tiles[layer, pos.x, pos.z].type == TileType.wall) break;
            }
        }
    }

    public static Vector3 RandomScanLocation()
    {
        return instance.scanLoctions[Random.Range(0, rayCount)];
    }

    void RevealTilesAroundPlayer()
    {
        bool reveal = false;

        // The fan runs from 45° left of forward toward the right. Lerp's t goes 0, 0.1, …, 0.9, so
        // the last ray stops just short of 45° right.
        Vector3 right = GameUtil.RightVector(player.transform.forward);
        Vector3 left = -right;

        Vector3 first = (player.transform.forward + left) * 0.5f;
        Vector3 last = (player.transform.forward + right) * 0.5f;
        first.Normalize();
        last.Normalize();

        int playerHeightInTiles = Mathf.RoundToInt(player.transform.position.y) + 3;

        RaycastHit hitInfo;
        float distance = 5;

        for (int i = 0; i < rayCount; i++)
        {
            var dir = Vector3.Lerp(first, last, i * 0.1f).normalized;

            // Rays start half a unit above the player's feet, reach up to 5 units, and test only
            // solid collision geometry.
            Physics.Raycast(player.transform.position + Vector3.up * 0.5f, dir, out hitInfo, distance, (int)Game.Defines.layers.solidCollision);
            Vector3 hitPoint = player.transform.position + dir * distance;

            // When nothing is hit, the ray's end point is clamped to the level area so the walk in
            // RevealBetweenPoints stays near the grid.
            hitPoint.x = Mathf.Clamp(hitPoint.x, -63, 64);
            hitPoint.z = Mathf.Clamp(hitPoint.z, -63, 64);

            if (hitInfo.collider)
            {
                // Nudges a quarter unit past the hit surface so that rounding lands in the tile
                // that was hit and not the open tile in front of it.
                Vector3Int roundedHit = Vector3Int.RoundToInt(hitInfo.point + dir * 0.25f);
                int cX = Mathf.Clamp(roundedHit.x + 64, 0, 127);
                int cZ = Mathf.Clamp(roundedHit.z + 64, 0, 127);

                if (cX < 0 || cX >= 128 || cZ < 0 || cZ >= 128)
                {
                    Debug.LogError("Minimap reveal OUT OF BOUNDS " + cX + "-" + cZ);
                    continue;
                }

                // The fog texture is uploaded at the end only when some ray found a tile it had
                // not found before.
                if (!tiles[playerHeightInTiles, cX, cZ].found)
                {
                    tiles[playerHeightInTiles, cX, cZ].found = true;
                    reveal = true;
                    RevealTile(cX, cZ, playerHeightInTiles);
                }

                hitPoint = hitInfo.point;
            }
            // Stored half a unit back from the ray's end toward the player, so the point lies in
            // open space.
            scanLoctions[i] = hitPoint - dir * 0.5f;
            RevealBetweenPoints(player.transform.position, hitPoint);
        }

        if (reveal)
        {
            minimapFogTexture[playerHeightInTiles].Apply();
        }
    }

    private bool CanSeeThroughTile(int x, int y, int layer)
    {
        return tiles[layer, x, y].type != TileType.wall;
    }

    /// <summary>
    /// Returns null when every pooled marker is in use. The marker is placed at (x + 0.5, z + 0.5)
    /// * 4 in its parent's space, so world x = 10 gives 42. Unlike the textures, no 64 offset is
    /// added. Its above and below indicators are only updated in SetCurrentLayer.
    /// </summary>
    public static RectTransform SetWaypoint(Vector3 position)
    {
        if (instance.freeWaypoints.Count == 0) { return null; }

        RectTransform rt = instance.freeWaypoints[0];
        instance.takenWaypoints.Add(rt);
        instance.waypointPositions.Add(position);
        instance.freeWaypoints.RemoveAt(0);
        rt.gameObject.SetActive(true);
        rt.anchoredPosition = new Vector2(position.x + 0.5f, position.z + 0.5f) * 4;
        return rt;
    }

    /// <summary>
    /// Removes the stored position at the same index first, keeping it in line with takenWaypoints,
    /// and then returns the marker to the free pool hidden. A null argument is ignored.
    /// </summary>
    internal static void RemoveWaypoint(RectTransform wp)
    {
        if (wp == null) { return; }
        int index = instance.takenWaypoints.IndexOf(wp);
        if (index >= 0)
        {
            instance.waypointPositions.RemoveAt(index);
        }
        instance.freeWaypoints.Add(wp);
        instance.takenWaypoints.Remove(wp);
        wp.gameObject.SetActive(false);
    }

    public void OnShown()
    {
    }
    #endregion
}

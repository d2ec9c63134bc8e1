using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Game;

/// <summary>
/// Scene-wide record of blood and ooze decals. It writes the newest ones into a save string and
/// spawns them back on load. Static methods reach it through Instance, which is set in Awake and
/// cleared in OnDestroy, so they need a live DecalManager in the scene.
/// </summary>
public class DecalManager : MonoBehaviour
{
    static DecalManager Instance;
    [Tooltip("Under which node are decals saved. If not defined, component transform will be used.")]
    public Transform container;
    public GameObject[] decalsWallBlood;
    public GameObject[] decalsWallOooze;
    public GameObject[] decalsFloorBlood;
    public GameObject[] decalsFloorOoze;
    [Tooltip("How many decals can live at the same time (-1 is unlimited)")]
    public int maxDecals = -1;
    public float verticalOffset = 0.1f;
    public LayerMask wallMask;

    /// <summary>
    /// Random.Range with int bounds excludes the upper one, so any element can be picked; an empty
    /// array makes the indexing throw.
    /// </summary>
    public GameObject DecalWallBlood
    {
        get
        {
            return decalsWallBlood[UnityEngine.Random.Range(0, decalsWallBlood.Length)];
        }
    }
    public GameObject DecalWallOooze
    {
        get
        {
            return decalsWallOooze[UnityEngine.Random.Range(0, decalsWallOooze.Length)];
        }
    }

    /// <summary>
    /// Type and surface are kept with the object so a save can rebuild the decal through GetDecal
    /// instead of storing a prefab reference.
    /// </summary>
    struct DecalInstance
    {
        public GameObject decal;
        public DecalType type;
        public DecalSurface surface;
        public DecalInstance(GameObject instance, DecalType decalType, DecalSurface decalSurface)
        {
            decal = instance;
            surface = decalSurface;
            type = decalType;
        }
    }

    List<DecalInstance> decals = new List<DecalInstance>();

    void Awake() { Instance = this; }
    void OnDestroy() { Instance = null; }

    // Use this for initialization
    void Start()
    {
        // if container is not defined, use our transform as reference
        if (container == null) container = transform;
    }


    /// <summary>
    /// Entries are joined by "?" and fields by "=", as type=surface=position=euler angles, with
    /// vector parts separated by "*". Example:
    /// "1=0=&lt;pos&gt;=&lt;angles&gt;?1=1=&lt;pos&gt;=&lt;angles&gt;". An empty list gives "-",
    /// which the loader reads as nothing to restore.
    /// </summary>
    public static string SaveGame_Save()
    {
        // if we have no decals, return none string
        if (Instance.decals.Count == 0)
            return "-";

        string values = "";

        DecalInstance instance;
        int saved = 0;
        // cycle from the backwards, always getting more likely to be pasted entities
        for (int i = 0; i < Instance.decals.Count; i++)
        {
            // Walking from the end writes the newest decals first, so they are the ones kept by
            // the cap below.
            int index = Instance.decals.Count - 1 - i;
            instance = Instance.decals[index];

            // Destroyed decals compare equal to null in Unity; they are skipped here but stay in
            // the list.
            if (instance.decal == null || instance.decal.transform == null) continue;

            // separate from the previous saved decal
            if (values.Length > 0)
                values += "?"; // decal separation

            // type and position
            values += ((int)instance.type).ToString() +
            "=" + ((int)instance.surface).ToString() +
            "=" + SaveGame.Vector3ToString(instance.decal.transform.position, "*") +
            "=" + SaveGame.Vector3ToString(instance.decal.transform.eulerAngles, "*");

            saved++;

            // limit the number of saved decals
            if (saved >= 20)
                return values;
        }
        return values;
    }

    /// <summary>
    /// An empty string or a leading "-" restores nothing. Every entry must hold four numeric "="
    /// fields, since the indexing and int.Parse throw otherwise. Entries are respawned in saved
    /// order, newest first, so their list order is reversed after a load.
    /// </summary>
    public static void SaveGame_LoadDecals(string values)
    {
        // if empty, don't load
        if (values.Length == 0)
            return;
        // old none string, or no decals
        if (values[0] == '-')
            return;

        string[] allDecals = values.Split(new string[] { "?" }, StringSplitOptions.None);
        for (int i = 0; i < allDecals.Length; ++i)
        {
            var data = allDecals[i].Split(new string[] { "=" }, StringSplitOptions.None);
            DecalType type = (DecalType)int.Parse(data[0]);
            DecalSurface surface = (DecalSurface)int.Parse(data[1]);
            Vector3 position = SaveGame.StringToVector3(data[2], "*");
            Vector3 angle = SaveGame.StringToVector3(data[3], "*");
            DecalManager.SpawnDecal(type, surface, position, angle);
        }
    }

    void Update()
    {

    }

    /// <summary>
    /// Register a decal used by something else
    /// </summary>
    /// <param name="obj"></param>
    public static void RegisterDecal(DecalType type, DecalSurface surface, GameObject obj)
    {
        if (type == DecalType.none) return;

        // save while keeping track of all decals
        Instance.decals.Add(new DecalInstance(obj, type, surface));
    }

    /// <summary>
    /// Places a decal at a given world pose, as the loader needs. It is registered before the nudge
    /// below, which only moves the object already referenced.
    /// </summary>
    public static GameObject SpawnDecal(DecalType type, DecalSurface surface, Vector3 pos, Vector3 angle)
    {
        if (type == DecalType.none) return null;

        GameObject res = Instantiate(
            Instance.GetDecal(type, surface),
            pos,
            Quaternion.identity);
        res.transform.localEulerAngles = angle;

        // save while keeping track of all decals
        Instance.decals.Add(new DecalInstance(res, type, surface));
      
        // if floor decal, add a little z-fight value
        if (surface == DecalSurface.floor)
        {
            // A random 0.001–0.002 shift gives overlapping decals distinct depths so they do not
            // z-fight. Floor decals move along world up; wall decals below move along their own
            // forward.
            res.transform.position += Vector3.up * UnityEngine.Random.Range(0.001f, 0.002f);
        }
        // if wall decal, add more z-fight value
        else if (surface == DecalSurface.wall)
        {
            res.transform.localPosition += res.transform.forward * UnityEngine.Random.Range(0.001f, 0.002f);
        }
        return res;
    }

    // Same as before, but we compute where it should land
    public static void SpawnDecal(DecalType type, float length, Vector3 origin, Vector3 direction)
    {
        if (type == DecalType.none) return;

        if (type == DecalType.skeleton) return;

        RaycastHit hit = new RaycastHit();
        Physics.Raycast(origin, direction, out hit, length, Defines.layers.solidCollision);

        // we found the area we want to put the decal
        if (hit.collider)
        {
            // if the surface is what we expect
            if (hit.collider.tag == "Wall" ||
                hit.collider.tag == "Floor" ||
                hit.collider.tag == "Water")
            {
                DecalSurface surface = 
                    hit.collider.tag == "Wall" ? 
                    DecalSurface.wall : DecalSurface.floor;

                GameObject prefab = Instance.GetDecal(type, surface);

                if (prefab == null)
                {
                    return;
                }

                // put the decal as a child of the hit collider
                GameObject res = Instantiate(prefab, hit.collider.transform);

                // This keeps the decal 0.005–0.01 off the surface along the normal.
                Vector3 point = hit.point + hit.normal * UnityEngine.Random.Range(0.005f, 0.01f);
                // Wall decals are set half a unit above the origin's whole-unit height, plus
                // jitter. With origin.y 1.7 and verticalOffset 0.1, y lands between 1.4 and 1.6.
                if (surface == DecalSurface.wall)
                    point.y = Mathf.Floor(origin.y) + 0.5f + UnityEngine.Random.Range(-Instance.verticalOffset, Instance.verticalOffset);

                res.transform.position = point;
                // Facing along the normal has to happen before the angle flattening below, which
                // starts from this rotation.
                res.transform.forward = hit.normal;
                ChunkManager.AddTransform(res.transform, false);


                // sample shade
                Vector3 shadePosition = point;
                // Shade is read 0.2 behind a wall face, or 0.3 above a floor point.
                if (hit.collider.tag == "Wall")
                {
                    shadePosition -= hit.normal * 0.2f;
                }
                // if hitting floor, sample in the air above the point
                else
                {
                    shadePosition += Vector3.up * 0.3f;
                }
                GameUtil.SetMeshRendererShade(res.GetComponentInChildren<MeshRenderer>(), LevelLoader.GetShadeValue(shadePosition));
                
                // for wall decals, force rotation to be always horizontal
                if (surface == DecalSurface.wall)
                {
                    // Zeroing local pitch and roll keeps wall decals upright. The angles are
                    // relative to the hit collider, which is the parent.
                    Vector3 dir = res.transform.localEulerAngles;
                    dir.x = 0f;
                    dir.z = 0f;
                    res.transform.localEulerAngles = dir;
                }

                // save while keeping track of all decals
                Instance.decals.Add(new DecalInstance(res, type, surface));
            }
        }
    }
    internal static GameObject GetDecalPrefab(DecalType type, DecalSurface surface)
    {
        return Instance.GetDecal(type, surface);
    }
    /// <summary>
    /// Only wallBlood and wallOoze have prefabs. The wall surface picks from the wall arrays; any
    /// other surface picks from the floor arrays.
    /// </summary>
    GameObject GetDecal(DecalType type, DecalSurface surface)
    {
        switch(type)
        {
            case DecalType.wallBlood:
                if (surface == DecalSurface.wall)
                    return DecalWallBlood;
                else
                    return decalsFloorBlood[UnityEngine.Random.Range(0, decalsFloorBlood.Length)];          
            case DecalType.wallOoze:
                if (surface == DecalSurface.wall)
                    return DecalWallOooze;
                else
                    return decalsFloorOoze[UnityEngine.Random.Range(0, decalsFloorOoze.Length)];
            default:
                return null;
        }
    }
}

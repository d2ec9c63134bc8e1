/*
 * Editor-created decoration description extending EntityInfo with flags for placement, shading,
 * saving and instancing. It also holds an integer parameter array, typed parameter records and a
 * replacement description under the Dev header.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DecorInfo", menuName = "Wizordum/Decor Info", order = 1)]
public class DecorInfo : EntityInfo
{
    // Prefab
    public bool hasUniqueId;
    public bool aiObstacle;
    public bool preciseRotation;
    public bool chunked;
    public bool sinkInWater;
    public bool skipShading;
    public bool stickToWall;
    public bool stickToFloor;
    public bool meshTextureAtlas;

    public int[] paramValues;
    public ParamData[] paramData;

    public int rotaitonOffset;

    public bool saveable;
    public bool obsolete;
    public bool performanceSkip;

    // Instancing
    public bool instancing;
    public bool instanceMeshOnly;
    public bool useRandomOffset = true;

    [Header("Dev")]
    public DecorInfo replaceInfo;
    public int replaceTargetParam;

    [System.Serializable]
    public class ParamData
    {
        public enum Type
        {
            meshTextureAtlas,
            meshTextureAtlasAnimation,
            verticalOffset
        }
        public Type type;
        public int valueNum;
        public float valueFloat;
        public bool disableLight;
        public string valueText = "";
        public GameObject prefab;
    }
}

/*
 * Editor-side decoration whose parameter selects one of its DecorInfo's paramData entries.
 * Applying an entry sets texture atlas frames or shifts the first child vertically, and it leaves
 * active only the matching object in paramObjects. The generic editor entry points forward
 * parameter id 0 to SetParam and ToggleParameter.
 */
using UnityEngine;
using UnityEngine.Events;

public class EditorDecor : EditorGameObject
{
    public DecorInfo info;
    public MeshTextureAtlas[] meshAtlases;
    public GameObject[] paramObjects;
    public Container container;

    int param;

    public override LevelEditorDefines.EditorGameObjectType Type
    {
        get
        {
            return LevelEditorDefines.EditorGameObjectType.decorations;
        }
    }

    public int Parameter
    {
        get
        {
            return param;
        }
    }

    public override int EditorParam1 { get { return Parameter; } }

    public void ToggleParameter()
    {
        // Cycling happens only when there is more than one entry, and SetParam wraps past the end
        // back to 0.
        if (info.paramData.Length > 1)
        {
            param += 1;
            SetParam(param);
        }
    }

    public override void SetEditorParameter(int paramId, int param)
    {
        if (paramId == 0)
            SetParam(param);
    }

    public override void ToggleEditorParameter(int paramId)
    {
        if (paramId == 0)
            ToggleParameter();
    }

    public void SetParam(int p)
    {
        param = p;

        // Without info the value is stored unchanged and nothing is applied.
        if (info == null || info.paramData == null) return;

        // Out-of-range values wrap to 0; for example, 3 with three entries becomes 0.
        if (param >= info.paramData.Length) param = 0;

        if (info.paramData.Length > 0 && param < info.paramData.Length)
        {
            DecorInfo.ParamData paramData = info.paramData[param];

            if (paramData.type == DecorInfo.ParamData.Type.meshTextureAtlas)
            {
                foreach (MeshTextureAtlas mta in meshAtlases)
                {
                    mta.SetTextureFrame(paramData.valueNum);
                }
            }
            else if (paramData.type == DecorInfo.ParamData.Type.meshTextureAtlasAnimation)
            {
                foreach (MeshTextureAtlas mta in meshAtlases)
                {
                    mta.SetTextureFrame(paramData.valueNum);
                }
            }
            else if (paramData.type == DecorInfo.ParamData.Type.verticalOffset)
            {
                transform.GetChild(0).transform.localPosition = Vector3.up * paramData.valueFloat;
            }
        }

        if (paramObjects != null)
        {
            for (int i = 0; i < paramObjects.Length; ++i)
            {
                // Only the object at the parameter's index is active, so a parameter beyond
                // paramObjects' length hides them all.
                paramObjects[i].gameObject.SetActive(param == i);
            }
        }
    }

    void Start()
    {
        if (container == null) 
            container = GetComponent<Container>();
    }

    internal override float GetSelectorSize()
    {
        if(info != null)
        {
            return info.editorSelectorSize;
        }
        return base.GetSelectorSize();
    }

    public void Setup(DecorInfo decorInfo)
    {
        info = decorInfo;
    }
}

/*
 * Resizes a RectTransform to fit its direct children along one axis, every frame and in edit mode
 * too. Update sums the included children's sizeDelta plus offset and the spacing between items. It
 * then writes that size on the chosen axis and keeps the other axis.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ContentScaler : MonoBehaviour
{
    public enum Type
    {
        vertical,
        horizontal
    }

    [SerializeField]
    private bool useDisabled = true;

    [SerializeField]
    private RectTransform target;

    [SerializeField]
    private Type type;

    [SerializeField]
    private List<RectTransform> ignore;

    [SerializeField]
    private float offset;

    [SerializeField]
    private float spacingPerItem;

    public void ForceUpdate()
    {
        Update();
    }

    private void Update()
    {
        if (target == null) return;

        int count      = 0;
        float height   = offset;
        float width    = offset;

        foreach (RectTransform rt in target)
        {
            // Inactive children still count unless useDisabled is false.
            if (useDisabled == false && rt.gameObject.activeSelf == false) continue;

            if (ignore.Contains(rt)) continue;

            height  += rt.sizeDelta.y;
            width   += rt.sizeDelta.x;
            count++;
        }

        // Spacing goes only between items: three children 50 high with offset 10 and spacing 5
        // give 10 + 150 + 2·5 = 170.
        height  += spacingPerItem * Mathf.Max(0, count - 1);
        width   += spacingPerItem * Mathf.Max(0, count - 1);

        if (type == Type.vertical)
        {
            GameUtil.SetRectTransformSize(target, target.sizeDelta.x, height);
        }
        else
        {
            GameUtil.SetRectTransformSize(target, width, target.sizeDelta.y);
        }
    }
}

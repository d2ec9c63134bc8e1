/*
 * Pages through the children of content one at a time. OnRight and OnLeft step index, then Refresh
 * clamps it to the child range, hides the arrow button at either end, hides the child shown before
 * and shows the new one.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoScreen : MonoBehaviour
{
    public Button buttonLeft;
    public Button buttonRight;
    public Transform content;
    int lastIndex;
    int index;

    public void OnRight()
    {
        index++;
        Refresh();
    }
    public void OnLeft()
    {
        index--;
        Refresh();
    }

    void Refresh()
    {
        if (index <= 0)
        {
            index = 0;
            buttonLeft.gameObject.SetActive(false);
        }
        else
        {
            buttonLeft.gameObject.SetActive(true);
        }

        if (index >= content.childCount-1)
        {
            index = content.childCount-1;
            buttonRight.gameObject.SetActive(false);
        }
        else
        {
            buttonRight.gameObject.SetActive(true);
        }

        // The old child is hidden before the new one is shown, so when clamping leaves index
        // unchanged, the same child is hidden and shown again and stays visible.
        content.GetChild(lastIndex).gameObject.SetActive(false);
        content.GetChild(index).gameObject.SetActive(true);

        lastIndex = index;
    }
}

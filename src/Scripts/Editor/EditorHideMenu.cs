/*
 * Slides a UI panel down into view while the pointer is over it and back up when the pointer
 * leaves. Start places the panel hideValue units above its anchor. Update moves a progress value
 * from 0 to 1 toward the target state and sets the position by linear interpolation between hidden
 * and shown. Hiding runs 1.25 times faster than showing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorHideMenu : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public float hideValue = 20f;
    public float animationSpeed = 10;
    private bool cursorIn;

    private float path;

    private RectTransform rect;

    // Start is called before the first frame update
    private void Start()
    {
        rect = transform.GetComponent<RectTransform>();
        rect.anchoredPosition = Vector2.up * hideValue;
    }

    // Update is called once per frame
    private void Update()
    {
        // Once the progress reaches the end it is heading for, Update returns early and stops
        // rewriting the position.
        if (cursorIn && path < 1)
        {
            path += Time.deltaTime * animationSpeed;

            if (path >= 1)
            {
                path = 1;
            }
        }
        else if (!cursorIn && path > 0)
        {
            // With animationSpeed 10, showing takes 0.1 s and hiding takes 0.08 s.
            path -= Time.deltaTime * animationSpeed * 1.25f;

            if (path <= 0)
            {
                path = 0;
            }
        }
        else
        {
            return;
        }

        // For example, with hideValue 20, a progress of 0.5 gives y = 20 − 10 = 10, and a progress
        // of 1 gives y = 0.
        rect.anchoredPosition = Vector2.up * hideValue + Vector2.down * hideValue * path; 
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        cursorIn = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        cursorIn = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        
    }
}

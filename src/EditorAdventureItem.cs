/*
 * Implements one clickable entry in the editor's adventure list. A Setup overload fills the name
 * and icon and, for adventure metadata, a level count. Pointer callbacks track hover, play UI
 * sounds and raise OnClick on left clicks or OnRightClick on right clicks. Select marks the item
 * as chosen. Each frame, Update fades the selection image's alpha toward a target while the item
 * is hovered or selected, and back down to 0 otherwise.
 */
using System;
using static Game;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditorAdventureItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler
{
    public TextMeshProUGUI labelName;
    public TextMeshProUGUI labelLevelsCount;
    
    public Image icon;
    public Image selection;

    public Color colorNormal;

    public UnityEvent OnClick = new UnityEvent();
    public UnityEvent OnRightClick = new UnityEvent();

    private AmbientData ambientInfo;

    private bool selected;
    private bool pointerOnObject;
    protected bool favorite;
    
    public AmbientData AmbientInfo { get => ambientInfo; }
    public MapEditor.AdventureMeta Meta { get => meta; }

    private MapEditor.AdventureMeta meta;

    bool playButtonUpSound = true;

    /// <summary>
    /// Target alphas for the highlight: hovering uses the lighter value, selection the stronger
    /// one.
    /// </summary>
    readonly float hoverAlpha = 0.1f;
    readonly float selectedAlpha = 0.2f;

    void Start()
    {
        
    }

    /// <summary>
    /// Alpha changes by 4 units per second, so fading out from 0.1 takes about 0.025 seconds. The
    /// fade-in step runs only while alpha is below the target.
    /// </summary>
    void Update()
    {
        if (selected || pointerOnObject)
        {
            if (selection.color.a < 1f)
            {
                var targetAlpha = selected ? selectedAlpha : hoverAlpha;
                if (selection.color.a < targetAlpha)
                {
                    float alpha = selection.color.a;
                    alpha += Time.deltaTime * 4;
                    if (alpha >= hoverAlpha)
                    {
                        alpha = targetAlpha;
                    }
                    SetSelectorAlpha(alpha);
                }
            }
        }
        if (!selected && !pointerOnObject)
        {
            if (selection.color.a > 0f)
            {
                float alpha = selection.color.a;
                alpha -= Time.deltaTime * 4;
                if (alpha <= 0f)
                {
                    alpha = 0f;
                }
                SetSelectorAlpha(alpha);
            }
        }
    }

    public void SetAmbientInfo(AmbientData ambient)
    {
        ambientInfo = ambient;
    }

    void SetSelectorAlpha(float alpha)
    {
        Color color = selection.color;
        color.a = alpha;
        selection.color = color;
    }

    public void RegisterOnClickAction(UnityAction action)
    {
        OnClick.AddListener(action);
    }

    public void RegisterOnRightClickAction(UnityAction action)
    {
        OnRightClick.AddListener(action);
    }

    protected void _Setup(string name)
    {
        // Starts the highlight transparent, so a new item shows no hover or selection until Update
        // or Select raises it.
        SetSelectorAlpha(0f);
        labelName.text = name;
    }

    public void Setup(MapEditor.AdventureMeta mapMeta)
    {
        _Setup(mapMeta.name);
        int mapsCount = mapMeta.mapsFiles.Count;
        // Counts adventure maps not listed in mapsFiles. For example, mapsCountAll 5 with 3 files
        // shows "3 (+2 unused)".
        int unused  = mapMeta.mapsCountAll - mapsCount;

        labelLevelsCount.text = mapsCount.ToString();
        if (unused > 0)
        {
            labelLevelsCount.text += " <color=#767066>(+" + unused.ToString() + " unused)</color>";
        }
		 
        // Clamping keeps an out-of-range icon index on the first or last icon instead of throwing.
        icon.sprite = Defines.customAdventureIcons[Mathf.Clamp((int)mapMeta.iconIdx, 0, Defines.customAdventureIcons.Length - 1)];

        meta = mapMeta;
    }

    public void Setup(string name, Sprite iconSprite)
    {
        _Setup(name);
        icon.sprite = iconSprite;
    }

    public void Setup(string name, Color iconColor)
    {
        _Setup(name);
        icon.color = iconColor;
    }
    public void Select(bool select)
    {
        // Deselecting does not clear the alpha here; Update fades it out on later frames.
        selected = select;
        if (select)
        {
            SetSelectorAlpha(selectedAlpha);
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!selected)
        {
            // Hover sound is played only for unselected items, with two values randomised between
            // 0.9 and 1.1.
            SoundPlayer.PlaySound(Sounds.editorHoverSoft, UnityEngine.Random.Range(0.9f, 1.1f), UnityEngine.Random.Range(0.9f, 1.1f), SoundPlayer.SoundChannelType.ui);
        }
        pointerOnObject = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerOnObject = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // The click sound is skipped for selected items or after DisableButtonUpSound, but
            // OnClick still fires.
            if (!selected && playButtonUpSound)
            {
                SoundPlayer.PlaySound(Sounds.editorButtonUp, UnityEngine.Random.Range(0.9f, 1.1f), UnityEngine.Random.Range(0.9f, 1.1f), SoundPlayer.SoundChannelType.ui);
            }
            OnClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClick.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        
    }

    public void DisableButtonUpSound()
    {
        playButtonUpSound = false;
    }
}

// Stand-in for UnityEngine.UI (Unity UI): Graphic, MaskableGraphic, Image, RawImage and Text holding their state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        protected Material m_Material;
        Color m_Color = Color.white;
        bool m_RaycastTarget = true;
        CanvasRenderer m_CanvasRenderer;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>();
                if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        // A cross-fade ends at once: nothing is drawn in between.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
        /// <summary>
        /// The colour is set at once, whatever the duration; Unity tweens it over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var c = canvasRenderer.GetColor();
            canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a));
        }

        /// <summary>
        /// Empty here; in Unity it marks layout, vertices and material for rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        bool m_Maskable = true;
        public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        Sprite m_Sprite;
        Type m_Type = Type.Simple;
        FillMethod m_FillMethod = FillMethod.Radial360;
        float m_FillAmount = 1f;
        Sprite m_OverrideSprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public bool preserveAspect { get; set; }

        public override void SetNativeSize()
        {
            var s = overrideSprite;
            // Unity divides the sprite rect by the image's pixels per unit and pins anchorMax to
            // anchorMin first; this stub sets sizeDelta to the raw rect size.
            if (s != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;
        Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }

        public override void SetNativeSize()
        {
            if (m_Texture != null && rectTransform != null)
                rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get; set; } = 14;
        public bool supportRichText { get; set; } = true;
    }
}

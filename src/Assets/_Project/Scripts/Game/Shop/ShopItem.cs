/*
 * Shows one shop slot and handles its highlight, selection and hold-to-buy behaviour. Pointer
 * enter and exit call ForceEnter and ForceLeave, which set the static Selected shared with Shop
 * and then run the private highlight routine that updates colours, sound, size and the selection
 * callback. While a normal item is highlighted and held, Update fills the purchase bar. At full it
 * marks the item purchased, takes the price from the profile treasure and notifies Shop. SetStyle
 * applies the normal, purchased or unavailable look from the item data set by Setup.
 */
using ZENVOTRO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UI = UnityEngine.UI;

public class ShopItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public enum Style
    {
        normal,
        purchased,
        unavailable,
    }

    [SerializeField] TextMeshProUGUI labelTitle;
    [SerializeField] TextMeshProUGUI labelSubtitle;
    [SerializeField] TextMeshProUGUI labelPrice;
    [SerializeField] UI.Image background;
    [SerializeField] UI.Image purchaseBackground;
    [SerializeField] UI.Image icon;
    [SerializeField] UI.Image coinsIcon;
    [SerializeField] AudioClip soundPurchased;
    [SerializeField] Floating floating;
    [SerializeField] Color colorTitleNormal;
    [SerializeField] Color colorTitleSelected;
    [SerializeField] Color colorPurchased;
    [SerializeField] Color colorUnavailable;
    [SerializeField] Color colorIconUnavailable;
    /// <summary>
    /// Invoked on each highlight; Shop uses it to update the description labels.
    /// </summary>
    public UnityAction OnSelected;
    public Style style;

    /// <summary>
    /// The one slot currently highlighted; cleared on leave, so Shop's Update sees null when
    /// nothing is selected.
    /// </summary>
    public static ShopItem Selected;
    bool mouseIn;
    ShopItemData shopItem;
    bool purchaseButtonHeld;

    /// <summary>
    /// Highlights or unhighlights without touching Selected or the floating animation, unlike
    /// ForceEnter and ForceLeave.
    /// </summary>
    public void Target(bool target)
    {
        OnPointerEnter(target);
    }

    void OnPointerEnter(bool enter)
    {
        mouseIn = enter;
        // Leaving cancels any purchase in progress and resets the fill to zero.
        if (!enter)
        {
            purchaseButtonHeld = false;
            purchaseBackground.fillAmount = 0;
            purchaseBackground.gameObject.SetActive(false);
        }

        if (style == Style.normal)
        {
            labelTitle.color = enter ? colorTitleSelected : colorTitleNormal;
        }

        if(enter)
        {
            background.gameObject.SetActive(true);
            var c = background.color;
            c.a = 0.5f;
            background.color = c;
        }

        if (enter)
            TransformAnimator.PlayBlinkAnimation(icon.transform, 7, 0.1f);

        // Children of the title label are shown only while highlighted.
        foreach (Transform t in labelTitle.transform)
            t.gameObject.SetActive(enter);

        if (enter)
        {
            SoundPlayer.PlaySound(Game.Sounds.menuNavigate, 0.7f, 0.8f, SoundPlayer.SoundChannelType.general);
        }

        if (enter && OnSelected != null)
            OnSelected();

        labelTitle.fontSize = enter ? 40 : 36;
    }

    public ShopItemData ShopItemData => shopItem;

    internal void Setup(ShopItemData item)
    {
        shopItem = item;
        icon.sprite = shopItem.icon;
        labelTitle.text = shopItem.title;
        labelSubtitle.text = shopItem.subtitle;
        labelPrice.text = GameUtil.FormatScore(shopItem.price);
        // Reapplies the current style so price and colours match the new data; the caller may set
        // a different style afterwards.
        SetStyle(style);

        floating.ResetFloating();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ForceEnter();
    }

    public void ForceEnter()
    {
        if(style == Style.normal)
            floating.enabled = true;
        Selected = this;
        OnPointerEnter(true);
    }

    public void ForceLeave()
    {
        if (style == Style.normal)
        {
            floating.ResetFloating();
            floating.enabled = false;
        }
        Selected = null;
        OnPointerEnter(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ForceLeave();
    }

    void Start()
    {
    }

    /// <summary>
    /// Purchase fill progress, from 0 to 1.
    /// </summary>
    public float PurchasePath => purchaseBackground.fillAmount;

    void Update()
    {
        if(mouseIn && purchaseButtonHeld && style == Style.normal)
        {
            // At 1.5 per unscaled second, the bar fills in about 0.67 seconds, even while the game
            // is paused.
            purchaseBackground.fillAmount += Time.unscaledDeltaTime * 1.5f;

            var path = purchaseBackground.fillAmount;
            GameUtil.SetAlpha(purchaseBackground, path * 0.7f);
            if (path >= 1)
            {
                SoundPlayer.PlaySound(soundPurchased, 0.7f);
                SetStyle(Style.purchased);
                purchaseBackground.gameObject.SetActive(false);
                TransformAnimator.PlayBlinkAnimation(transform, 6, 0.15f);

                // The spent-treasure statistic grows only when the treasure was actually taken.
                if (ProfileManager.GameProgress.TryToTakeTreasure(shopItem.price))
                    ProfileManager.IncreaseStat(ZENVOTRO.StatisticType.treasurespent, shopItem.price);

                Shop.Blink();
                // Shop records the upgrade and restyles every slot against the remaining treasure.
                Shop.OnItemPurchased(shopItem);

                floating.ResetFloating();
                floating.enabled = false;
            }
        }

        // Fade out
        if(!mouseIn && background.color.a > 0)
        {
            // An unhighlighted background loses 3.5 alpha per unscaled second, so from 0.5 it
            // vanishes in about 0.14 seconds and is then deactivated.
            var c = background.color;
            c.a -= Time.unscaledDeltaTime * 3.5f;
            background.color = c;
            if (c.a <= 0)
                background.gameObject.SetActive(false);
        }
    }

    public void SetPurchaseButtonHeld(bool set)
    {
        purchaseButtonHeld = set;
        if(set)
            purchaseBackground.gameObject.SetActive(true);
        // Releasing also clears the fill and alpha, so the next hold starts from empty.
        if(!set)
        {
            purchaseBackground.gameObject.SetActive(false);
            purchaseBackground.fillAmount = 0;
            GameUtil.SetAlpha(purchaseBackground, 0);
        }
    }

    public void SetStyle(Style newStyle)
    {
        style = newStyle;
        // The coin icon shows for every style except purchased.
        coinsIcon.gameObject.SetActive(style != Style.purchased);
        switch(style)
        {
            case Style.normal:
                {
                    labelTitle.color = colorTitleNormal;
                    labelPrice.color = colorTitleNormal;
                    // Requires Setup to have stored item data, since the price is read from it.
                    labelPrice.text = GameUtil.FormatScore(shopItem.price);
                    icon.color = Color.white;
                    break;
                }
            case Style.purchased:
                {
                    labelTitle.color = colorPurchased;
                    labelPrice.text = "Purchased";
                    icon.color = Color.white;
                    labelPrice.color = colorPurchased;
                    break;
                }
            case Style.unavailable:
                {
                    labelTitle.color = colorPurchased;
                    labelPrice.text = GameUtil.FormatScore(shopItem.price);
                    labelTitle.color = colorIconUnavailable;
                    labelPrice.color = colorIconUnavailable;
                    break;
                }
        }
    }

}

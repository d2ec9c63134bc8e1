/*
 * Runs the shop screen. Start gathers the ShopItem slots under itemsRoot, wires each slot's
 * selection callback and opens the weapon category. A category fills the first slots, in order,
 * with its item data from Game.Defines.shopData and hides the rest, styling each slot as
 * purchased, unavailable or normal from the profile's upgrades and treasure. Input handlers move a
 * clamped selection index over the visible slots, switch tabs, and track the interact button,
 * which Update passes each frame to the selected slot for its hold-to-buy fill. Slots report
 * purchases through the static instance, and leaving saves progress and reloads the main game.
 */
using ZENVOTRO;
using Newtonsoft.Json;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UI = UnityEngine.UI;

public class Shop : MonoBehaviour
{
    /// <summary>
    /// Values are used as indices into styles and shopTabButtons, so both need an entry for each
    /// category before LAST.
    /// </summary>
    public enum Category
    {
        WeaponUpgrades,
        SpellUpgrades,
        CharacterUpgrades,

        LAST,
    }

    [Serializable]
    public struct CategoryDescription
    {
        public string Name;
        public Color ColorTitle;
        public Color ColorBanner;
    }

    /// <summary>
    /// Set in Start; Blink and OnItemPurchased read it, so they require the shop to have started.
    /// </summary>
    static Shop instance;

    [SerializeField] TextMeshProUGUI labelGold;
    [SerializeField] TextMeshProUGUI labelCategory;
    [SerializeField] TextMeshProUGUI labelDescription;
    [SerializeField] TextMeshProUGUI labelDescTitle;
    [SerializeField] RectTransform itemsRoot;
    [SerializeField] AudioSource audioSource;
    [SerializeField] ShopTabButton[] shopTabButtons;
    [SerializeField] RectTransform shopTabGlow;
    [SerializeField] UI.Image[] categoryBanners;
    [SerializeField] AudioClip soundNextCategory;
    [SerializeField] MessageBox messageBox;
    [SerializeField] UI.Image vignette;

    [SerializeField] CategoryDescription[] styles;

    float blinkTimer;
    ShopItem[] items;
    Category currentCategory;
    /// <summary>
    /// Index into items of the highlighted slot; -1 means none has been selected yet, so SelectItem
    /// has nothing to leave.
    /// </summary>
    int selectionIdx = -1;
    bool confirmButtonHeld;
    bool interactButtonHeld;

    void Start()
    {
        instance = this;
        messageBox.Initialize();
        items = itemsRoot.GetComponentsInChildren<ShopItem>();
        foreach(var item in items)
        {
            // Each lambda captures its own loop item, so every slot reports itself when selected.
            item.OnSelected = () => OnShopItemSelected(item);
        }

        Game.ShowCursor(true);
        SelectCategory(Category.WeaponUpgrades);
        RefreshTreasure();
        SelectItem(0);
    }

    /// <summary>
    /// Counts active slots. A category activates slots from the start of items, so this is also how
    /// many leading indices are selectable.
    /// </summary>
    public int AvailableItems()
    {
        var n = 0;
        foreach (var item in items)
        {
            if (item.gameObject.activeSelf)
                n++;
        }
        return n;
    }

    public static void Blink()
    {
        instance.vignette.gameObject.SetActive(true);
        instance.blinkTimer = 0;
        GameUtil.SetAlpha(instance.vignette, 0);
    }

    /// <summary>
    /// Records the upgrade, then refreshes the gold label and every slot's style, since the lower
    /// treasure may make other items unaffordable.
    /// </summary>
    public static void OnItemPurchased(ShopItemData item)
    {
        ZENVOTRO.Achievements.Achieve("shop1");
        ProfileManager.GameProgress.AddUpgrade(item);
        instance.RefreshTreasure();
    }

    void RefreshTreasure()
    {
        labelGold.text = GameUtil.FormatScore(ProfileManager.GameProgress.Treasure);
        RefreshItemsAvailability();
        TransformAnimator.PlaySqueezeBlinkAnimation(labelGold.transform, 6, 0.15f);
    }

    void OnShopItemSelected(ShopItem item)
    {
        labelDescription.text = item.ShopItemData.description;
        if(currentCategory == Category.WeaponUpgrades)
        {
            var apostrophe = "'s";
            // Indexing the last character requires a non-empty subtitle. One ending in 's' gets a
            // bare apostrophe, so "Boots" gives "Boots' secondary attack" and "Sword" gives
            // "Sword's secondary attack".
            if (item.ShopItemData.subtitle[item.ShopItemData.subtitle.Length - 1] == 's')
                apostrophe = "'";
            labelDescTitle.text = item.ShopItemData.subtitle + apostrophe + " secondary attack";
        }
        else if(currentCategory == Category.SpellUpgrades)
        {
            labelDescTitle.text = item.ShopItemData.subtitle;
            // Spell items replace the data description with a fixed text built from the title.
            labelDescription.text = "+1 max charge for " + item.ShopItemData.title + " spell";
        }
        else if(currentCategory == Category.CharacterUpgrades)
        {
            labelDescTitle.text = item.ShopItemData.subtitle;
        }
    }

    void Update()
    {
        labelDescTitle.gameObject.SetActive(ShopItem.Selected != null);
        labelDescription.gameObject.SetActive(ShopItem.Selected != null);

        // Only a normal (buyable) selected item receives the held state; otherwise the hold sound
        // is stopped.
        if (ShopItem.Selected && ShopItem.Selected.style == ShopItem.Style.normal)
        {
            ShopItem.Selected.SetPurchaseButtonHeld(interactButtonHeld);
        }
        else
        {
            if(audioSource.isPlaying)
                audioSource.Stop();
        }

        if(vignette.gameObject.activeSelf)
        {
            // Unscaled time times 5 makes the blink last about 0.2 seconds even while the game is
            // paused, with alpha reaching at most 0.1 scaled by the curve.
            blinkTimer += Time.unscaledDeltaTime * 5;
            GameUtil.SetAlpha(vignette, 0.1f * Game.Defines.animationCurves.curveSin.Evaluate(blinkTimer));
            if (blinkTimer >= 1)
                vignette.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        Game.ShowCursor(true);
    }

    /// <summary>
    /// Restyles the current category's slots without rebuilding them, relying on slot i still
    /// holding item i from GenerateCategory.
    /// </summary>
    void RefreshItemsAvailability()
    {
        var shopItems = Game.Defines.shopData.GetItems(currentCategory);
        var treasure = ProfileManager.GameProgress.Treasure;
        for(int i = 0; i < shopItems.Count; i++)
        {
            var item = items[i];
            if (ProfileManager.GameProgress.HasUpgrade(shopItems[i]))
            {
                item.SetStyle(ShopItem.Style.purchased);
            }
            else if(shopItems[i].price > treasure)
            {
                item.SetStyle(ShopItem.Style.unavailable);
            }
            else
            {
                item.SetStyle(ShopItem.Style.normal);
            }
        }
    }

    /// <summary>
    /// items must hold at least as many slots as the category has entries, since slot i is indexed
    /// directly.
    /// </summary>
    void GenerateCategory(Category category)
    {
        currentCategory = category;

        foreach (var item in items)
            item.gameObject.SetActive(false);

        var shopItems = Game.Defines.shopData.GetItems(currentCategory);
        var treasure = ProfileManager.GameProgress.Treasure;
        for (int i = 0; i < shopItems.Count; i++)
        {
            var item = items[i];
            item.gameObject.SetActive(true);
            // Setup must come before SetStyle, because the style code reads the slot's price data.
            item.Setup(shopItems[i]);

            if (ProfileManager.GameProgress.HasUpgrade(shopItems[i]))
            {
                item.SetStyle(ShopItem.Style.purchased);
            }
            else if (shopItems[i].price > treasure)
            {
                item.SetStyle(ShopItem.Style.unavailable);
            }
            else
            {
                item.SetStyle(ShopItem.Style.normal);
            }
        }
    }

    public void Input_OnConfirm(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if(messageBox.Shown)
        {
            NavigationGroup.Input_OnConfirm();
            return;
        }

        // Repeated phases are ignored; only a change between pressed and released passes.
        if (confirmButtonHeld == context.performed)
            return;

        // The held flag is set only while a buyable item is selected.
        confirmButtonHeld = context.performed && ShopItem.Selected && ShopItem.Selected.style == ShopItem.Style.normal;

        if (!context.performed)
            return;

        NavigationGroup.Input_OnConfirm();
    }

    public void Input_OnInteract(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (messageBox.Shown)
            return;

        bool prevHeld = interactButtonHeld;
        if (prevHeld == context.performed)
            return;

        // Held only while a normal item is selected. The hold sound starts on the press edge and
        // stops on release or when nothing buyable is selected.
        interactButtonHeld = context.performed && ShopItem.Selected && ShopItem.Selected.style == ShopItem.Style.normal;
        if (!interactButtonHeld)
        {
            audioSource.Stop();
        }
        else if(!prevHeld && interactButtonHeld)
        {
            audioSource.Play();
        }
    }

    public void Input_OnCancel(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (!context.performed)
            return;

        if(messageBox.Shown)
        {
            NavigationGroup.Input_OnOnCancel();
            return;
        }

        // Confirming the dialog goes through OnExit, which saves progress and returns to the main
        // game level.
        MessageBox.ShowConfirmation("Exit Shop", "Are you sure, there's nothing else you need may need from the Sorcerer's Shop?", () => OnExit(), null);
    }

    public void Input_OnUp(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (messageBox.Shown)
            return;

        if (!context.performed)
            return;

        NavigationGroup.Input_OnUp();
        // Moves by four slots; SelectItem clamps, so from index 2 the result is 0.
        SelectItem(selectionIdx - 4);
    }

    public void Input_OnDown(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (messageBox.Shown)
            return;

        if (!context.performed)
            return;
        NavigationGroup.Input_OnDown();
        // From index 2 with 6 visible slots, 6 is clamped to the last slot, 5.
        SelectItem(selectionIdx + 4);
    }

    public void Input_OnLeft(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (messageBox.Shown)
        {
            NavigationGroup.Input_OnLeft();
            return;
        }

        // A release notifies the navigation group through the cancel call; other non-performed
        // phases are ignored.
        if (!context.performed)
        {
            if(context.canceled)
                NavigationGroup.Input_OnLeftCancel();
            return;
        }
        NavigationGroup.Input_OnLeft();
        SelectItem(selectionIdx - 1);
    }

    public void Input_OnRight(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (messageBox.Shown)
        {
            NavigationGroup.Input_OnRight();
            return;
        }

        if (!context.performed)
        {
            if (context.canceled)
                NavigationGroup.Input_OnRightCancel();
            return;
        }
        NavigationGroup.Input_OnRight();
        SelectItem(selectionIdx + 1);
    }

    void SelectItem(int index)
    {
        // With no visible slots, the selection is left unchanged.
        int available = AvailableItems();
        if (available == 0)
            return;

        var lastSelection = selectionIdx;
        // Clamps into the visible range; an index of 7 with 5 available selects 4.
        selectionIdx = Mathf.Clamp(index, 0, available - 1);

        if (lastSelection >= 0)
        {
            items[lastSelection].ForceLeave();
        }

        items[selectionIdx].ForceEnter();
    }

    public void Input_OnNextTab(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (messageBox.Shown)
            return;

        if (!context.performed)
            return;

        // Wraps after the third tab back to the first, matching the three categories before LAST.
        int idx = (int)currentCategory;
        shopTabButtons[idx].Deselect();
        idx++;
        if (idx >= 3)
            idx = 0;
        shopTabButtons[idx].Select(true);
        SelectCategory((Category)idx);
        shopTabGlow.position = shopTabButtons[idx].transform.position;

        SoundPlayer.PlaySound(soundNextCategory, 1.0f, 1, SoundPlayer.SoundChannelType.ui);
    }

    public void Input_OnPreviousTab(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (messageBox.Shown)
            return;

        if (!context.performed)
            return;

        int idx = (int)currentCategory;
        shopTabButtons[idx].Deselect();
        idx--;
        // Going back from the first tab wraps to the last category.
        if (idx < 0)
            idx = (int)Category.LAST - 1;
        shopTabButtons[idx].Select(true);
        SelectCategory((Category)idx);
        shopTabGlow.position = shopTabButtons[idx].transform.position;

        SoundPlayer.PlaySound(soundNextCategory, 0.9f, 0.6f, SoundPlayer.SoundChannelType.ui);
    }

    void SelectCategory(Category cat)
    {
        GenerateCategory(cat);
        // The banners keep their own alpha and take only the category's banner colour.
        labelCategory.color = styles[(int)cat].ColorTitle;
        foreach (var banner in categoryBanners)
        {
            var a = banner.color.a;
            var c = styles[(int)cat].ColorBanner;
            c.a = a;
            banner.color = c;
        }

        labelCategory.text = styles[(int)cat].Name;
        // Selection restarts at the first slot of each category.
        SelectItem(0);
    }

    public void OnExit()
    {
        ConfirmExit();
    }

    public void ConfirmExit()
    {
        ProfileManager.SaveProgress();
        // Reloads the main game at the active episode and level.
        GameUtil.LoadGame_Main(LiveData.ActiveEpisodeId, LiveData.ActiveLevelId);
    }

    public void Input_OnControllsChanged(PlayerInput input)
    {
        // The "Default" control scheme maps to the default input type; any other scheme counts as
        // gamepad.
        Game.SetInputType(input.currentControlScheme == "Default" ? InputType.DEFAULT : InputType.GAMEPAD);
    }
}

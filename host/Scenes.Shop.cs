using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The level's end screen (Game scene) and the Sorcerer's Shop (Shop scene), as their scene files hold them.
public static partial class Scenes
{
    // The won screen, hidden until the level ends: its show animation (unscaled: the game is paused), title, status, prompt
    // and one row per stat (name, value, extra value shown later).
    static void WonScreen(Level level)
    {
        var screen = Object.FindObjectOfType<GameWonScreen>();
        level.gameWonScreen = screen;
        Object.DestroyImmediate(screen.animator.gameObject);
        screen.animator = Animation(screen.gameObject, "show", 1f, (1f, "OnAnimationEnd"));
        screen.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        screen.labelStatus.text = "Level Complete";
        screen.labelPrompt.text = "Press Fire to continue";
        screen.labelPrompt.gameObject.SetActive(false);
        foreach (var (field, name) in new[] { ("labelKills", "Kills"), ("labelSecrets", "Secrets"), ("labelLoot", "Loot"), ("labelTreasure", "Treasure"),
            ("labelTimeNow", "Time"), ("labelTimePar", "Par Time"), ("labelTimeBest", "Best Time"), ("labelScoreNow", "Score"),
            ("labelScoreBest", "Best Score"), ("labelScoreOverall", "Overall Score") })
        {
            var stat = Child(screen.transform, name, typeof(RectTransform)).AddComponent<GameWonStat>();
            stat.labelName = Text(stat.transform, name + " Name", name);
            stat.labelValue = Text(stat.transform, name + " Value", "");
            stat.labelExtra = Text(stat.transform, name + " Extra", "");
            stat.labelExtra.gameObject.SetActive(false);
            Set(screen, field, stat);
        }
        screen.gameObject.SetActive(false);
    }

    // The shop: gold, category title and banner, item description, the rows the items fill (8), the three category tabs,
    // the exit confirmation box and the purchase vignette (hidden).
    static void ShopScreen()
    {
        var shop = Root("Shop", typeof(RectTransform)).AddComponent<Shop>();
        foreach (var (field, name) in new[] { ("labelGold", "Label Gold"), ("labelCategory", "Label Category"), ("labelDescTitle", "Label Description Title"),
            ("labelDescription", "Label Description") })
            Set(shop, field, Text(shop.transform, name, ""));
        var items = Child(shop.transform, "Items", typeof(RectTransform)).GetComponent<RectTransform>();
        Set(shop, "itemsRoot", items);
        for (int i = 0; i < 8; i++)
        {
            var row = Child(items, "Shop Item " + (i + 1), typeof(RectTransform)).AddComponent<ShopItem>();
            Set(row, "floating", row.gameObject.AddComponent<Floating>());
            Widgets(row);
        }
        var styles = new[] { "Weapon Upgrades", "Spell Upgrades", "Character Upgrades" };
        var tabs = new ShopTabButton[styles.Length];
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i] = Child(shop.transform, "Tab " + styles[i], typeof(RectTransform)).AddComponent<ShopTabButton>();
            Set(tabs[i], "icon", Child(tabs[i].transform, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        }
        Set(shop, "shopTabButtons", tabs);
        Set(shop, "categoryBanners", new[] { Child(shop.transform, "Category Banner", typeof(RectTransform), typeof(Image)).GetComponent<Image>() });
        Set(shop, "styles", System.Array.ConvertAll(styles, s => new Shop.CategoryDescription { Name = s, ColorTitle = Color.white, ColorBanner = Color.white }));
        Set(shop, "messageBox", MessageBoxWindow(shop.transform));
        var vignette = Child(shop.transform, "Vignette", typeof(RectTransform), typeof(Image));
        vignette.SetActive(false);
        Set(shop, "vignette", vignette.GetComponent<Image>());
        Widgets(shop);
        Object.FindObjectOfType<Hud>().GetComponent<Canvas>().enabled = false; // the shop does not show the HUD canvas
    }
}

using UnityEngine;

// The saved-game browsers (pause menu: save and load; main menu: load) with their slots.
public static partial class Scenes
{
    // A save or load browser (hidden; its window shows it) with its slots "Save Slot 1".. (a click on a slot saves to or loads
    // from it) and the selected save's details.
    static SaveGameBrowser SaveBrowser(Transform parent, GameMenu menu, SaveGameBrowser.Type type)
    {
        var browser = Section<SaveGameBrowser>(parent, type == SaveGameBrowser.Type.save ? "Save Game Browser" : "Load Game Browser", false);
        Set(browser, "type", type);
        Set(browser, "gameMenu", menu);
        Set(browser, "window", HiddenWindow(browser));
        var slots = Child(browser.transform, "Saves", typeof(RectTransform)).GetComponent<RectTransform>();
        Set(browser, "savesContainer", slots);
        for (int i = 0; i < (type == SaveGameBrowser.Type.save ? 10 : 12); i++) SaveSlot(slots, browser, i + 1); // game0-9 (+ auto, quick)
        var navigation = browser.gameObject.AddComponent<NavigationGroup>(); // the menu's Cancel goes back through the browser's OnBackButton
        Set(navigation, "sectionOwner", browser);
        Set(navigation, "firstSelected", slots.GetChild(0).GetComponent<SaveGameEntry>());
        var details = Child(browser.transform, "Save Details", typeof(RectTransform)).transform;
        Set(browser, "saveDetails", details);
        foreach (var field in new[] { "labelDifficulty", "labelTime", "labelScore" }) Set(browser, field, Text(details, field, ""));
        Widgets(browser);
        return browser;
    }

    // A slot: its name (shown when it holds a save), date, and the empty label; the marker of the selected slot.
    static void SaveSlot(Transform parent, SaveGameBrowser browser, int number)
    {
        var entry = Child(parent, "Save Slot " + number, typeof(RectTransform)).AddComponent<SaveGameEntry>();
        Set(entry, "browser", browser);
        Set(entry, "buttonSound", entry.gameObject.AddComponent<ButtonSound>());
        foreach (var (group, label, text) in new[] { ("groupNormal", "labelName", ""), ("groupDate", "labelDate", ""), ("groupEmpty", "labelEmpty", "Empty") })
        {
            var holder = Child(entry.transform, group, typeof(RectTransform)).transform;
            Set(entry, group, holder);
            Set(entry, label, Text(holder, label, text));
        }
        Set(entry, "marker", Child(entry.transform, "Marker", typeof(RectTransform)).transform);
    }
}

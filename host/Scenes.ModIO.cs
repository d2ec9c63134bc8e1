using MapEditor;
using ModIOBrowser;
using UnityEngine;
using UnityEngine.UI;

// mod.io in the scenes: the main menu's mod.io browser (the plugin's prefab: here only its Close button), the Level Editor's
// adventure settings window (name, author, description, icon, the maps in play order, save, upload) and its upload progress window.
public static partial class Scenes
{
    static Browser ModIoBrowser(Transform parent)
    {
        var browser = Child(parent, "mod.io Browser", typeof(RectTransform)).AddComponent<Browser>();
        UiButton(browser.transform, "Close", Browser.Close);
        return browser;
    }

    static EditorAdventureEditor AdventureEditorWindow(Transform parent)
    {
        var window = Section<EditorAdventureEditor>(parent, "Adventure Editor", true);
        Set(window, "entryPrefab", Resources.Load<GameObject>("Editor/Level File Entry"));
        var inputName = Input(window.transform, "Input Adventure Name");
        Set(window, "inputName", inputName);
        Set(window, "inputAuthor", Input(window.transform, "Input Adventure Author"));
        Set(window, "inputDescription", Input(window.transform, "Input Adventure Description"));
        Set(window, "selectorIcon", Selector(window.transform, "Selector Adventure Icon"));
        Set(window, "coverImage", Child(window.transform, "Cover", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>());
        // The maps in play order, and the adventure's other maps.
        var used = Child(window.transform, "Used Maps", typeof(RectTransform));
        Set(used.AddComponent<ContentScaler>(), "target", used.GetComponent<RectTransform>());
        Set(window, "used", used.transform);
        Set(window, "unused", Child(window.transform, "Unused Maps", typeof(RectTransform)).transform);
        // Shown when uploading without a mod.io login; its button closes it.
        var auth = Child(window.transform, "Auth Message", typeof(RectTransform));
        Text(auth.transform, "Label", "Log in to mod.io to upload adventures.");
        Set(window, "authMessage", auth.transform);
        Set(window, "authButton", UiButton(auth.transform, "OK", null));
        auth.SetActive(false);
        // Save (greyed out while the name is empty) writes adventure.def; Upload saves and sends the folder to mod.io.
        var save = UiButton(window.transform, "Save Adventure", window.Save);
        save.image = save.GetComponent<Image>();
        Set(window, "buttonCreate", save.gameObject.AddComponent<ButtonEffect>());
        Set(save.GetComponent<ButtonEffect>(), "uiButton", save);
        inputName.onValueChanged.AddListener(_ => window.OnNameLabelChanged());
        UiButton(window.transform, "Upload", window.UploadAdventure);
        UiButton(window.transform, "Close", window.Hide);
        return window;
    }

    // The upload's progress, then its result and the button that closes it.
    static EditorLoading EditorLoadingWindow(Transform parent)
    {
        var loading = Section<EditorLoading>(parent, "Editor Loading", false);
        var title = Child(loading.transform, "Title", typeof(RectTransform), typeof(CanvasGroup));
        Set(loading, "titleGroup", title.GetComponent<CanvasGroup>());
        Set(loading, "labelCreating", Text(title.transform, "Label Creating", "Uploading adventure...").transform);
        Set(loading, "labelUpdating", Text(title.transform, "Label Updating", "Updating adventure...").transform);
        Label(loading, "labelStatusError", "Label Error");
        Label(loading, "labelStatusSuccess", "Label Success");
        Set(loading, "button", UiButton(loading.transform, "OK", loading.Close).transform);
        Set(loading, "imageAnimator", Child(loading.transform, "Image", typeof(RectTransform), typeof(Image)).AddComponent<SpriteAnimation>());
        return loading;
    }
}

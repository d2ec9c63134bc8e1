/*
 * Builds the editor's adventure picker from UserContentData.adventuresMeta, creating one prefab
 * item per adventure and tracking a single selected item. Clicking an item moves the selection to
 * it. Open loads the selected adventure into LiveData and returns to the editor UI.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class EditorAdventureSelect : MonoBehaviour
{
    [SerializeField] private RectTransform adventuresContainer;
    [SerializeField] private GameObject listItemPrefab;
    [SerializeField] private GameObject createNewAdventureItem;

    private List<EditorAdventureItem> items = new List<EditorAdventureItem>();

    bool initialized;

    EditorAdventureItem selected;

    void Initialize()
    {
        // Guards against creating the list items more than once.
        if (initialized) return;
        initialized = true;
        LoadItems();
    }

    void Start ()
    {
        Initialize();
    }

    public void Show (bool show)
    {
        gameObject.SetActive(show);
        if (show) EditorUI.Show(false, false);
    }

    void OnItemSelected(EditorAdventureItem item)
    {
        // Clears the previous highlight before marking the new item, so only one item shows as
        // selected.
        if (selected)
        {
            selected.Select(false);
        }
        item.Select(true);
        selected = item;
    }

    void LoadItems()
    {
        if (UserContentData.adventuresMeta != null)
        {
            foreach (var m in UserContentData.adventuresMeta)
            {
                var item = AddItem(m);

                // The first adventure loaded becomes the default selection.
                if (selected == null) OnItemSelected(item);
            }
        }
        // Places the create-new entry in the same container as the adventure items.
        createNewAdventureItem.transform.SetParent(this.adventuresContainer.transform);
    }

    public EditorAdventureItem AddItem(MapEditor.AdventureMeta meta)
    {
        var _go = GameObject.Instantiate(listItemPrefab, adventuresContainer);
        EditorAdventureItem item = _go.GetComponent<EditorAdventureItem>();
        items.Add(item);

        item.Setup(meta);

        // Set actions.
        item.RegisterOnClickAction(() =>
        {
            OnItemSelected(item);
        });

        return item;
    }

    public void Open()
    {
        // Expects an item to be selected, as set by LoadItems or a click.
        LiveData.SelectAdventure(selected.Meta);
        Show(false);
        EditorUI.Show(true, false);
        LevelEditor.SetAdventureCoverTexture(selected.Meta.path);

        // The load-map view opens only when the adventure has at least one map.
        if (LiveData.AdventureSelected.mapsCountAll > 0) LevelEditor.ShowLoadMap();
        GameUtil.CheckForUserTileset(true, false);
    }
}

/*
 * Shows a sliding side panel that lists the level editor's placeable entities of one type, with
 * search, selection and favorites. Show sets the entity type and calls GenerateList, which reuses
 * or creates list items from the EntitiesBank. Update then slides the panel in or out along a
 * curve. Clicking an item routes through OnItemSelected, which reports the database index to
 * LevelEditor and stores the item's list position per type, so rebuilding the list can reselect
 * it. Right-clicking toggles the entity's uid in a per-type favorites list. Search hides
 * non-matching items and records their indices so SearchReset can show them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EditorObjectPanel : MonoBehaviour
{
    /// <summary>
    /// Set to the first panel enabled while the field is empty, so SearchActive reads that panel's
    /// input field.
    /// </summary>
    private static EditorObjectPanel instance;

    /// <summary>
    /// List positions are reused across GenerateList calls; the Setup call gives each item the bank
    /// index it stands for, so its list position and its bank index can differ.
    /// </summary>
    public List<EditorObjectListItem> itemList = new List<EditorObjectListItem>();

    public EntitiesBank entitiesBank;

    [Header("Animation")]
    public float animationSpeed     = 5.0f;

    public RectTransform content;
    public RectTransform rootTransform;
    public GameObject prefabItem;
    public AnimationCurve animationCurve;

    // favorites
    private List<int> favDecor  = new List<int>();
    private List<int> favEnemies = new List<int>();
    private List<int> favPkcups = new List<int>();
    private List<int> favActors = new List<int>();

    [Header("Defaults")]
    public Texture iconDefaultEnemy;
    public Texture iconDefaultActor;
    public Texture iconDefaultDecor;
    public Texture iconDefaultPickup;

    [Header("Search")]
    public TMP_InputField searchInput;
    public Button searchConfirm;
    public Button searchReset;

    /// <summary>
    /// Indices into itemList of items hidden only because they did not match the search, kept so a
    /// reset or a new query can consider them again.
    /// </summary>
    private List<int> searchExcludedItems = new List<int>();
    /// <summary>
    /// Cleared while SearchReset writes to the input field, so the resulting value-changed callback
    /// returns early instead of searching.
    /// </summary>
    private bool searchEvents = true;

    /// <summary>
    /// Slide progress from 0 (hidden) to 1 (shown). At animationSpeed 5 a full slide takes about
    /// 0.2 seconds.
    /// </summary>
    private float animTime = 0;
    
    /// <summary>
    /// Position in itemList of the selected item, used by ToggleFavorite when no index is given.
    /// </summary>
    private int selectionIndex;

    // type of entity currently shown in the panel
    private LevelEditorDefines.EditorGameObjectType type = 
        LevelEditorDefines.EditorGameObjectType.none;
    private LevelEditorDefines.WindowState state = 
        LevelEditorDefines.WindowState.off;

    /// <summary>
    /// True only while a panel instance exists and its search field has keyboard focus.
    /// </summary>
    public static bool SearchActive 
    {
        get
        {
            return instance && instance.searchInput.isFocused;
        }
    }

    /// <summary>
    /// Listeners are added on every enable and removed on disable, so each event keeps a single
    /// handler across enable cycles.
    /// </summary>
    private void OnEnable() 
    {
        if (instance == null)
        {
            instance = this;
        }
        searchInput.onValueChanged.AddListener((a) => { SearchValueChanged(); });
        searchConfirm.onClick.AddListener(() => { Search(); });
        searchReset.onClick.AddListener(() => { SearchReset(); });
    }

    private void OnDisable()
    {
        searchInput.onValueChanged.RemoveAllListeners();
        searchConfirm.onClick.RemoveAllListeners();
        searchReset.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Called on every edit of the search text.
    /// </summary>
    private void SearchValueChanged()
    {
        if (!searchEvents) {return;}

        // Clearing the text shows everything again, but only if a search has hidden something.
        if (searchExcludedItems.Count > 0 && string.IsNullOrEmpty(searchInput.text))
        {
            SearchReset();
            return;
        }

        // Non-empty text shorter than 3 characters leaves the current filter unchanged. For
        // example, typing "gob" filters, but deleting back to "go" does not.
        if (searchInput.text.Length < 3) {return;}

        Search();
    }

    /// <summary>
    /// Filters the list by a case-insensitive substring match on each item's label.
    /// </summary>
    private void Search()
    {
        if (itemList.Count == 0) {return;}
        bool res;

        // The previous exclusions are copied before the list is cleared, so items hidden by the
        // last query are tested again. Items hidden for other reasons stay hidden.
        int[] searchCopy = searchExcludedItems.ToArray();
        searchExcludedItems.Clear();

        for (int i = 0; i < itemList.Count; i++)
        {
            // Only items that are visible or were hidden by the search take part in the filter.
            if (itemList[i].gameObject.activeSelf || searchCopy.Contains(i))
            {
                res = itemList[i].label.text.IndexOf(searchInput.text, 
                    StringComparison.OrdinalIgnoreCase) >= 0;
                itemList[i].gameObject.SetActive(res);
                if (!res)
                {
                    searchExcludedItems.Add(i);
                }
            }
        }
    }

    /// <summary>
    /// Clears the search text, then shows again every item that the search hid.
    /// </summary>
    private void SearchReset()
    {
        // clear the search input without letting the input field trigger 
        // search refresh
        searchEvents = false;
        searchInput.text = string.Empty;
        searchEvents = true;

        // Nothing was hidden by the search, so no item needs to be shown again.
        if (searchExcludedItems.Count == 0) {return;}

        foreach (int index in searchExcludedItems)
        {
            itemList[index].gameObject.SetActive(true);
        }
        searchExcludedItems.Clear();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Places the panel at x = 10 before any slide animation runs.
        SetPosition(10);
    }

    /// <summary>
    /// Moves animTime toward 1 while the panel is on and toward 0 while it is off, stopping once
    /// the end is reached.
    /// </summary>
    void Update()
    {
        if (state == LevelEditorDefines.WindowState.on && animTime < 1)
        {
            animTime += Time.deltaTime * animationSpeed;
            if (animTime >= 1) {animTime = 1;}
            // The curve maps progress to a fraction of the panel width. At animTime 1, with curve
            // value 1 and width 300, the panel sits at x = -300.
            SetPosition(animationCurve.Evaluate(animTime) * -rootTransform.sizeDelta.x);
        }
        
        if (state == LevelEditorDefines.WindowState.off && animTime > 0)
        {
            animTime -= Time.deltaTime * animationSpeed;
            if (animTime <= 0) {animTime = 0;}
            SetPosition(animationCurve.Evaluate(animTime) * -rootTransform.sizeDelta.x);
        }
    }

    /// <summary>
    /// Creates the list of entities that can be placed in the
    /// level editor based on the defined blueprint database.
    /// </summary>
    public void GenerateList()
    {
        // Holds the uids that are favorites for the current type, so each rebuilt item shows its
        // favorite mark.
        List<int> favoriteList;
        // The search is reset first, so no stale exclusion indices point at items that are about
        // to be reused.
        SearchReset();
        // Every existing item is hidden. Only entries that pass the filters below are shown again.
        foreach (var listItem in itemList)
        {
            listItem.gameObject.SetActive(false);
        }

        favoriteList = GetFavoriteList(type);

        if (type == LevelEditorDefines.EditorGameObjectType.pickups)
        {
            for (int i = 0; i < entitiesBank.pickups.Length; i++)
            {
                var data = entitiesBank.pickups[i];

                if (!data.available) {continue;}
                // Entries that need content newer than Game.Defines.currentContent are skipped.
                if (data.availableWithContent > Game.Defines.currentContent) {continue;}
                if (data.devOnly) {continue;}
                if (!data.canBePlacedInWorld) {continue;}

                EditorObjectListItem item = null;

                // Reuses the item at the same position as the bank index if one exists. Otherwise
                // a new item is appended.
                if ((itemList.Count - 1) >= i)
                {
                    item = itemList[i];
                }
                else
                {
                    item = CreateNewItem();
                }
                // Stored in the item as its DatabaseIndex, which OnItemSelected and SetFavorite
                // use to look the entity up again.
                int dbIndex = i;
                
                item.Setup(data.DisplayName, data.editorPreview, dbIndex);
                item.gameObject.SetActive(true);
                item.SetParameterized(false);
                // Favorites are matched by the entity uid, not by the bank index.
                item.SetFavorite(favoriteList.Contains(data.uid), false);
                // Selects the item at the position last remembered for pickups, so the selection
                // survives a rebuild.
                if (itemList.Count > 0) {OnItemSelected(itemList[idxPickups]);}
            }
        }


        if (type == LevelEditorDefines.EditorGameObjectType.enemies)
        {
            for (int i = 0; i < entitiesBank.creatures.Length; i++)
            {
                var data = entitiesBank.creatures[i];

                if (!data.available) {continue;}
                if (data.availableWithContent > Game.Defines.currentContent) {continue;}
                if (data.devOnly) {continue;}
                
                EditorObjectListItem item = null;

                if ((itemList.Count - 1) >= i)
                {
                    item = itemList[i];
                }
                else
                {
                    item = CreateNewItem();
                }
                item.SetParameterized(false);

                int dbIndex = i;
                item.name = data.DisplayName;
                item.Setup(
                    data.DisplayName, 
                    data.editorListIcon == null ? iconDefaultEnemy : data.editorListIcon, 
                    dbIndex);
                item.gameObject.SetActive(true);
                item.SetFavorite(favoriteList.Contains(data.uid), false);
                if (itemList.Count > 0) {OnItemSelected(itemList[idxEnemies]);}
            }
        }


        if (type == LevelEditorDefines.EditorGameObjectType.actors)
        {
            for (int i = 0; i < entitiesBank.actors.Length; i++)
            {
                var data = entitiesBank.actors[i];

                if (!data.available) {continue;}
                if (data.availableWithContent > Game.Defines.currentContent) {continue;}
                if (data.devOnly) {continue;}

                EditorObjectListItem item = null;

                if ((itemList.Count - 1) >= i)
                {
                    item = itemList[i];
                }
                else
                {
                    item = CreateNewItem();
                }
                item.SetParameterized(false);

                int dbIndex = i;
                item.Setup(
                    data.DisplayName, 
                    data.editorListIcon == null ? iconDefaultActor : data.editorListIcon, dbIndex);
                item.gameObject.SetActive(true);
                item.SetFavorite(favoriteList.Contains(data.uid), false);
                if (itemList.Count > 0) {OnItemSelected(itemList[idxActors]);}
            }
        }


        if (type == LevelEditorDefines.EditorGameObjectType.decorations)
        {
            for (int i = 0; i < entitiesBank.decor.Length; i++)
            {
                var data = entitiesBank.decor[i];

                // Obsolete decor is listed only when skipObsolete is false, and it is then shown
                // with a red label.
                if (skipObsolete && data.obsolete) {continue;}
                if (data.availableWithContent > Game.Defines.currentContent) {continue;}
                if (data.devOnly) {continue;}

                EditorObjectListItem item = null;

                if ((itemList.Count - 1) >= i)
                {
                    item = itemList[i];
                }
                else
                {
                    item = CreateNewItem();
                }

                // An item counts as parameterized when its paramData has at least one element.
                if (data.paramData != null)
                {
                    item.SetParameterized(data.paramData.Length >= 1);
                }

                string displayName = data.DisplayName;
                if (data.obsolete)
                {
                    // The color tag is TextMeshPro rich text, so the obsolete name renders in red.
                    displayName = "<color=red>" + displayName + "</color>";
                }
                int dbIndex = i;

                item.Setup(
                    displayName, 
                    data.editorListIcon == null ? iconDefaultDecor : data.editorListIcon, dbIndex);

                item.gameObject.SetActive(true);
                item.SetFavorite(favoriteList.Contains(data.uid), false);
                if (itemList.Count > 0) {OnItemSelected(itemList[idxDecor]);}
                // Unavailable decor is still set up in its slot but is hidden afterwards.
                if (!data.available)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }
    }
    
    /// <summary>
    /// creates a copy of the list entry object and configures the list
    /// to propagate the event to the new object
    /// </summary>
    private EditorObjectListItem CreateNewItem()
    {
        // The item is created under the scroll content and appended to itemList, so its list
        // position equals the count minus 1.
        var obj = Instantiate(prefabItem, content);
        var item = obj.GetComponent<EditorObjectListItem>();
 
        itemList.Add(item);
        item.RegisterOnClickAction(() => {OnItemSelected(item);});
        // The position is captured at creation, and the right-click favorite toggle acts on this
        // position.
        int idx = itemList.Count - 1;
        item.RegisterOnRightClickAction(() => {OnItemRightClicked(item, idx);});
        return item;
    }
    
    /// <summary>
    /// Called if a user right clicks on a list item.
    /// </summary>
    /// <param name="item"></param>
    private void OnItemRightClicked(EditorObjectListItem item, int index)
    {
        // Right-clicking toggles the favorite state of the item at the given position, with a
        // sound.
        ToggleFavorite(index);
    }

    // visibility
    public void Show(LevelEditorDefines.EditorGameObjectType panelType)
    {
        // The type must be set before GenerateList, because both the list contents and the
        // favorites list depend on it.
        type = panelType;
        GenerateList();
        state = LevelEditorDefines.WindowState.on;
        // Reset after GenerateList, which may have changed it through OnItemSelected.
        selectionIndex = 0;
    }

    public void Hide()
    {
        state = LevelEditorDefines.WindowState.off;
    }
    // --------

    public void OnItemSelected(EditorObjectListItem item)
    {
        // Marks only the given item as selected and records its list position.
        for (int i = 0; i < itemList.Count; i++)
        {
            var t = itemList[i];

            if (t == item)
            {
                selectionIndex = i;
            }
            t.Select(t == item);
        }


        // LevelEditor is told the type and the bank index, not the list position.
        LevelEditor.OnListItemObjectSelected(type, item.DatabaseIndex);
        // All cached entities are cleared, so only the one that matches the current type is set
        // below.
        decor = null;
        actor = null;
        pickup = null;
        enemy = null;

        if (type == LevelEditorDefines.EditorGameObjectType.decorations)
        {
            decor = Game.Defines.entitiesBank.GetDecorFromIndex(item.DatabaseIndex);
            // The list position is remembered per type, so GenerateList can reselect it when this
            // type is shown again.
            idxDecor = selectionIndex;
        }
        if (type == LevelEditorDefines.EditorGameObjectType.actors)
        {
            actor = Game.Defines.entitiesBank.GetActorFromIndex(item.DatabaseIndex);
            idxActors = selectionIndex;
        }
        if (type == LevelEditorDefines.EditorGameObjectType.pickups)
        {
            pickup = Game.Defines.entitiesBank.GetPickupFromIndex(item.DatabaseIndex);
            idxPickups = selectionIndex;
        }
        if (type == LevelEditorDefines.EditorGameObjectType.enemies)
        {
            enemy = Game.Defines.entitiesBank.GetCreatureFromIndex(item.DatabaseIndex);
            idxEnemies = selectionIndex;
        }
    }

    /// <summary>
    /// Only the x of the anchored position changes; y is kept.
    /// </summary>
    private void SetPosition(float xPosition)
    {
        Vector2 x = rootTransform.anchoredPosition;
        x.x = xPosition;
        rootTransform.anchoredPosition = x;
    }

    /// <summary>
    /// Last selected list position for each entity type, read by GenerateList when it reselects.
    /// </summary>
    private int idxActors = 0;
    private int idxDecor = 0;
    private int idxPickups = 0;
    private int idxEnemies = 0;

    /// <summary>
    /// Entity looked up for the latest selection or favorite change. SetFavorite adds or removes
    /// the uid of each one that is not null.
    /// </summary>
    private DecorInfo decor;
    private ActorInfo actor;
    private PickupInfo pickup;
    private CreatureInfo enemy;

    /// <summary>
    /// When true, GenerateList skips decor marked obsolete.
    /// </summary>
    public bool skipObsolete = true;

    /// <summary>
    /// mark item as favorite.
    /// </summary>
    /// <param name="selection"></param>
    /// <param name="set"></param>
    /// <param name="playSound"></param>
    /// <returns></returns>
    public void SetFavorite(int selection, bool set, bool playSound = false)
    {
        // selection is a position in itemList. It is turned into a bank index to fetch the entity
        // and its uid.
        List<int> favoriteList = GetFavoriteList(type);
        int dbIndex = itemList[selection].DatabaseIndex;
        if (type == LevelEditorDefines.EditorGameObjectType.decorations)
        {
            decor = Game.Defines.entitiesBank.GetDecorFromIndex(dbIndex);
        }
        if (type == LevelEditorDefines.EditorGameObjectType.actors)
        {
            actor = Game.Defines.entitiesBank.GetActorFromIndex(dbIndex);
        }
        if (type == LevelEditorDefines.EditorGameObjectType.pickups)
        {
            pickup = Game.Defines.entitiesBank.GetPickupFromIndex(dbIndex);
        }
        if (type == LevelEditorDefines.EditorGameObjectType.enemies)
        {
            enemy = Game.Defines.entitiesBank.GetCreatureFromIndex(dbIndex);
        }

        // Types with no favorites list, such as none, return before the item's favorite mark is
        // changed.
        if (favoriteList == null) {return;}

        if (actor != null)
        {
            if (set) {favoriteList.Add(actor.uid);}
            else {favoriteList.Remove(actor.uid);}
        }

        if (decor != null)
        {
            if (set) {favoriteList.Add(decor.uid);}
            else {favoriteList.Remove(decor.uid);}
        }

        if (enemy != null)
        {
            if (set) {favoriteList.Add(enemy.uid);}
            else {favoriteList.Remove(enemy.uid);}
        }
        

        if (pickup != null)
        {
            if (set) {favoriteList.Add(pickup.uid);}
            else {favoriteList.Remove(pickup.uid);}
        }

        // The item's mark is updated after the uid list, so both show the same state.
        itemList[selection].SetFavorite(set, playSound);
    }

    /// <summary>
    /// toggles an item's visibility state as favorite.
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public void ToggleFavorite(int idx = -1)
    {
        // A negative index means the current selection.
        if (idx < 0)
            idx = selectionIndex;
        SetFavorite(idx, !itemList[idx].Favorite, true);
    }

    /// <summary>
    /// Returns the list of favorite entity UIDs for the
    /// given entity type.
    /// </summary>
    /// <param name="listType"></param>
    /// <returns></returns>
    private List<int> GetFavoriteList(LevelEditorDefines.EditorGameObjectType listType)
    {
        // Each entity type has its own uid list. Any other type returns null, which SetFavorite
        // treats as "no favorites".
        switch (listType)
        {
            case LevelEditorDefines.EditorGameObjectType.actors: return favActors;
            case LevelEditorDefines.EditorGameObjectType.decorations: return favDecor;
            case LevelEditorDefines.EditorGameObjectType.enemies: return favEnemies;
            case LevelEditorDefines.EditorGameObjectType.pickups: return favPkcups;
            default: return null;
        }
    }
}

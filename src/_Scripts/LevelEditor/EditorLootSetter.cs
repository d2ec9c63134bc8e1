/*
 * One window serves two modes, chosen by which Show overload ran: spawner mode lists creatures and
 * container mode lists pickups. Only one of activeSpawner and activeContainer is set at a time,
 * and OnHide clears both. Fill reuses pooled rows and wires each row's left and right clicks to
 * Select and Remove by its index into entries. Every change then calls Refresh, which marks the
 * selected rows and rewrites the summary label.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

// Picks the creature of an enemy spawner (its parameter 1 = creature uid, read by LevelLoader)
// or edits the pickups inside a container (saved as SmContainer.cids).
public class EditorLootSetter : Window
{
    [SerializeField] RectTransform content;
    [SerializeField] GameObject prefabListItem;
    [SerializeField] TextMeshProUGUI labelTitle;
    [SerializeField] TextMeshProUGUI labelContent;

    /// <summary>
    /// The row pool only grows. Rows beyond the current list are hidden, not destroyed.
    /// </summary>
    List<EditorObjectListItem> items = new List<EditorObjectListItem>();
    List<EntityInfo> entries = new List<EntityInfo>();

    EditorActor activeSpawner;
    Container activeContainer;

    public void Show(EditorActor spawner)
    {
        activeSpawner = spawner;
        activeContainer = null;
        if (labelTitle) labelTitle.text = "Spawner Creature";

        List<EntityInfo> list = new List<EntityInfo>();
        foreach (CreatureInfo creature in Game.Defines.entitiesBank.creatures)
        {
            if (IsListed(creature)) list.Add(creature);
        }
        Fill(list);
        Show();
    }

    public void Show(Container container)
    {
        activeContainer = container;
        activeSpawner = null;
        // Creates the list here so later Add, Remove and Contains calls never meet null.
        if (container.items == null) container.items = new List<PickupInfo>();
        if (labelTitle) labelTitle.text = container.displayName;

        List<EntityInfo> list = new List<EntityInfo>();
        foreach (PickupInfo pickup in Game.Defines.entitiesBank.pickups)
        {
            // Pickups must also be placeable in the world; creatures only need IsListed.
            if (IsListed(pickup) && pickup.canBePlacedInWorld) list.Add(pickup);
        }
        Fill(list);
        Show();
    }

    // left click: spawner creature / add to container
    public void Select(int index)
    {
        if (index < 0 || index >= entries.Count) return;

        if (activeSpawner)
        {
            int uid = entries[index].uid;
            // Before the uid is set, the spawner's parameter range is widened to cover it. A range
            // of 3 - 7 with uid 9 becomes 3 - 9, and no range becomes 9 - 9.
            RangeInt range = activeSpawner.parameterRange;
            if (range == null || uid < range.min || uid > range.max)
            {
                activeSpawner.parameterRange = range == null ? new RangeInt(uid, uid) : new RangeInt(Mathf.Min(range.min, uid), Mathf.Max(range.max, uid));
            }
            activeSpawner.SetParameter1(uid);
        }

        if (activeContainer)
        {
            // A full container drops its oldest item. A maxItems of 0 or less counts as 1. With
            // maxItems 2 holding A and B, adding C leaves B and C.
            if (activeContainer.items.Count >= Mathf.Max(1, activeContainer.maxItems))
            {
                activeContainer.items.RemoveAt(0);
            }
            // Nothing prevents duplicates, so the same pickup can be in the container more than
            // once.
            activeContainer.items.Add((PickupInfo)entries[index]);
        }

        LevelEditor.SetUnsavedChanges(true);
        Refresh();
    }

    // right click: take one of this pickup out of the container
    public void Remove(int index)
    {
        if (!activeContainer || index < 0 || index >= entries.Count) return;
        // List.Remove takes out only the first equal entry, so one right click removes one copy.
        if (activeContainer.items.Remove((PickupInfo)entries[index]))
        {
            LevelEditor.SetUnsavedChanges(true);
            Refresh();
        }
    }

    public void ClearItems()
    {
        if (!activeContainer) return;
        activeContainer.items.Clear();
        LevelEditor.SetUnsavedChanges(true);
        Refresh();
    }

    public void Close()
    {
        Hide();
    }

    protected override void OnHide()
    {
        activeSpawner = null;
        activeContainer = null;
    }

    static bool IsListed(EntityInfo info)
    {
        // Hides unavailable and dev-only entries, and entries whose content level is above
        // Game.Defines.currentContent.
        return info != null && info.available && !info.devOnly && info.availableWithContent <= Game.Defines.currentContent;
    }

    void Fill(List<EntityInfo> list)
    {
        entries = list;
        for (int i = 0; i < list.Count; i++)
        {
            if (i >= items.Count)
            {
                EditorObjectListItem created = Instantiate(prefabListItem, content).GetComponent<EditorObjectListItem>();
                // Copies the loop variable so each closure keeps its own row index. Otherwise all
                // would see the final value of the shared i.
                int idx = i;
                created.RegisterOnClickAction(() => { Select(idx); });
                created.RegisterOnRightClickAction(() => { Remove(idx); });
                items.Add(created);
            }
            EntityInfo info = list[i];
            // The row index is passed as the database index, so clicks map back to entries, not to
            // bank positions. The list icon falls back to the editor preview.
            items[i].Setup(info.DisplayName, info.editorListIcon != null ? info.editorListIcon : info.editorPreview, i);
            items[i].gameObject.SetActive(true);
        }
        for (int i = list.Count; i < items.Count; i++)
        {
            items[i].gameObject.SetActive(false);
        }
        Refresh();
    }

    void Refresh()
    {
        string text = "";
        for (int i = 0; i < entries.Count; i++)
        {
            bool selected = false;
            if (activeSpawner) selected = entries[i].uid == activeSpawner.Parameter1;
            // In container mode a row is marked if the pickup is present at least once.
            if (activeContainer) selected = activeContainer.items.Contains((PickupInfo)entries[i]);
            items[i].Select(selected);
        }

        if (activeContainer)
        {
            foreach (PickupInfo p in activeContainer.items)
            {
                text += (text.Length > 0 ? ", " : "") + p.DisplayName;
            }
            // Yields text such as "2/3: A, B", with the limit again at least 1.
            text = activeContainer.items.Count + "/" + Mathf.Max(1, activeContainer.maxItems) + (text.Length > 0 ? ": " + text : "");
        }
        else if (activeSpawner)
        {
            CreatureInfo creature = Game.Defines.entitiesBank.GetCreatureFromInfo(activeSpawner.Parameter1);
            // Shows "-" when Parameter1 matches no creature.
            text = creature ? creature.DisplayName : "-";
        }

        if (labelContent) labelContent.text = text;
    }
}

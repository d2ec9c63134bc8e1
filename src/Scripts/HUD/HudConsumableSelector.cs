/*
 * Pops up a row of consumable icons for a short time. Start hides the row and instantiates
 * maxEntries icons from iconPrefab. Rebuild fills them from the inventory's available consumables
 * and parents the selector marker under the chosen one. Show makes the row visible and resets its
 * timer, and Update hides it after timeToHide seconds.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HudConsumableSelector : MonoBehaviour
{
    public class Entry
    {
        public      Image           image;
        public      TextMeshProUGUI label;
        public ConsumableType type = ConsumableType.none;
    }

    private enum State
    {
        none = -1,
        shown,
        hidden,
    }
    
    private State state = State.none;

    /// <summary>
    /// maxEntries is static, so it is already 10 when this instance field is initialized; Start
    /// fills every slot.
    /// </summary>
    private Entry[] entries = new Entry[maxEntries];
    private static int maxEntries = 10;

    public RectTransform parentTransform;
    public RectTransform container;
    public RectTransform selector;
    public GameObject    iconPrefab;
    public TextMeshProUGUI labelItemName;

    private float timerShown;
    public float timeToHide = 1;
    
    void Start()
    {
        Hide();
        
        // Exactly maxEntries icons are created under container and start hidden, so Rebuild can
        // show at most ten consumables.
        for ( int i = 0; i < maxEntries; i++ )
        {
            entries[i] = new Entry();
            var g = Instantiate(iconPrefab, container);
            entries[i].image = g.GetComponent<Image>();
            entries[i].label = g.GetComponentInChildren<TextMeshProUGUI>();
            entries[i].image.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if ( state == State.shown )
        {
            // Time accumulates only while shown, and Show resets it, so each Show keeps the row up
            // for another timeToHide seconds.
            timerShown += Time.deltaTime;
            if ( timerShown > timeToHide )
            {
                Hide();
            }
        }
    }

    private List<ConsumableType> availableConsumables = new List<ConsumableType>();

    private void Refresh()
    {
    }

    public void Rebuild( Inventory inventory, ConsumableType selectedConsumable  )
    {
        availableConsumables.Clear();
        // The list is cleared first so repeated rebuilds do not accumulate entries.
        inventory.GetAvailableConsumables(ref availableConsumables);

        for ( int i = 0; i < maxEntries; i++ )
        {
            entries[i].image.gameObject.SetActive( i < availableConsumables.Count );
            if ( i >= availableConsumables.Count )
                continue;

            var amount = inventory.GetConsumable(availableConsumables[i]);
            // A listed consumable with amount 0 or less keeps its slot active but skips the
            // update, so the slot keeps its previous type, sprite and count.
            if ( amount <= 0 ) continue;

            ConsumableType type = availableConsumables[i];
            var info = Game.Defines.entitiesBank.GetConsumable(type);
                
            entries[i].type = type;
            entries[i].image.sprite = info.hudIcon;
            Color col = Color.white;

            // The selected entry stays opaque, names the item and takes the marker 5 units right
            // of its icon, while the others drop to alpha 0.75. If the selection is not listed,
            // the name and marker keep their previous state.
            if ( type == selectedConsumable )
            {
                labelItemName.text = info.DisplayName;
                selector.SetParent(entries[i].image.transform);
                selector.localPosition = Vector2.right * 5;
            }
            else
            {
                col.a = 0.75f;
            }
            
            entries[i].image.color = col;
            entries[i].label.text = amount.ToString();
        }
    }

    public void Show()
    {
        parentTransform.gameObject.SetActive(true);
        timerShown = 0;
        state = State.shown;
    }

    private void Hide()
    {
        state = State.hidden;
        parentTransform.gameObject.SetActive(false);
    }
}

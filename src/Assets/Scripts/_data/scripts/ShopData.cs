/*
 * Holds the shop's item lists, one per category, and hands back the list matching a Shop.Category.
 * ShopItemData is a single entry with an icon, text, a string uid and a price.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ShopData", menuName = "Wizordum/Shop Data", order = 1)]
public class ShopData : ScriptableObject {

    public List<ShopItemData> WeaponUpgrades = new List<ShopItemData>();
    public List<ShopItemData> SpellUpgrades = new List<ShopItemData>();
    public List<ShopItemData> CharacterUpgrades = new List<ShopItemData>();

    public void RefreshLists()
    {
    }

    private void FetchFiles(string path, string type, ref string[] files)
    {
    }

    internal List<ShopItemData> GetItems(Shop.Category category)
    {
        // Returns the stored list itself, so a caller that adds or removes entries changes the
        // asset's list; a category outside the three gives null.
        switch (category)
        {
            case Shop.Category.WeaponUpgrades:
                return WeaponUpgrades;
            case Shop.Category.SpellUpgrades:
                return SpellUpgrades;
            case Shop.Category.CharacterUpgrades:
                return CharacterUpgrades;       
        }

        return null;
    }
}

[CreateAssetMenu(fileName = "ShopItemData", menuName = "Wizordum/Shop Item Data", order = 1)]
public class ShopItemData : ScriptableObject {
    public Sprite icon;
    public string uid = "";
    public string title;
    public string subtitle;
    [TextArea(2, 3)]
    public string description;
    /// <summary>
    /// New items are priced at 1000 unless changed.
    /// </summary>
    public uint price = 1000;
}

/*
 * Holds one lore page's text and paper style behind read-only properties, with an id that
 * WorldBank.GetLore matches.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Lore Data", menuName = "Wizordum/Lore Data", order = 1)]
public class LoreData : ScriptableObject
{
    public enum PaperType
    {
        normal, bloody
    }

    [TextArea(5, 5)]
    [SerializeField] string text;
    [SerializeField] PaperType type;
    public string Text { get { return text; } }
    public PaperType Type { get { return type; } }

    public int id = -1;
}

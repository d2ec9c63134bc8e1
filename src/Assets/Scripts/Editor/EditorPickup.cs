/*
 * Represents a pickup placed in the editor. It holds its PickupInfo blueprint and a difficulty
 * level shown by a floating label. Init creates the label if it is missing. SetDifficulty calls
 * Init and then writes the level's name, number and color to the label. ToggleDifficulty cycles
 * through the levels.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditorPickup : EditorGameObject
{
    // Info blueprint from the database
    public PickupInfo info;

    public bool canSetDifficulty = true;
    public TextMeshPro labelDifficulty;

    private Difficulty difficultyLevel;
    
    public override LevelEditorDefines.EditorGameObjectType Type 
    {
        get => LevelEditorDefines.EditorGameObjectType.pickups;
    }

    public Difficulty DifficultyLevel {get => difficultyLevel;}

    /// <summary>
    /// Uses the blueprint's selector size when one is set, and the base size otherwise.
    /// </summary>
    internal override float GetSelectorSize()
    {
        if (info != null)
        {
            return info.editorSelectorSize;
        }

        return base.GetSelectorSize();
    }

    public void Setup(PickupInfo pickupInfo)
    {
        info = pickupInfo;
    }

    /// <summary>
    /// Cycles between pickup difficulty levels which are used
    /// when spawning ingame.
    /// </summary>
    public void ToggleDifficulty()
    {
        if (!canSetDifficulty) {return;}
        // Steps to the next level and wraps back to Easy once the value passes 3. For example, 3
        // becomes 4, which wraps to Easy.
        difficultyLevel++;
        if ((int)difficultyLevel > 3)
        {
            difficultyLevel = Difficulty.Easy;
        }
        SetDifficulty(difficultyLevel);
    }

    public void SetDifficulty(Difficulty newDifficulty)
    {
        if (!canSetDifficulty){return;}
        // Ensures the label exists before it is written to.
        Init();
        difficultyLevel = newDifficulty;
        // Shows the name and a 1-based number. A level with int value 1 gives "<name> (2)".
        string difficultyString = difficultyLevel.ToString()  + " (" +
            ((int)difficultyLevel + 1).ToString() + ")";
        labelDifficulty.text = difficultyString;
        labelDifficulty.color = Game.Defines.colorDifficulty[(int)difficultyLevel];
        // The label is hidden at Easy.
        labelDifficulty.gameObject.SetActive(newDifficulty != Difficulty.Easy);
    }

    private void Init()
    {
        if (canSetDifficulty && labelDifficulty == null)
        {
            GameObject text = Instantiate(
                LevelEditor.DifficultyLabelPrefab, transform);
            text.transform.localPosition = Vector3.up * 0.5f;
            // The label is assigned before SetDifficulty is called, so the Init inside it finds
            // the label and does not create another.
            labelDifficulty = text.GetComponent<TextMeshPro>();
            this.SetDifficulty(this.difficultyLevel);
        }
    }

    private void Start() {
        Init();
    }
}

/*
 * Editor-side enemy marker that holds a difficulty level and a small integer parameter, and
 * mirrors both on TextMeshPro labels.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class EditorEnemy : EditorGameObject
{
    public RangeInt parameterRange = new RangeInt(0,0);
    public CreatureInfo info;
    public TextMeshPro labelDifficulty;
    public TextMeshPro labelParameter;

    Difficulty difficultyLevel = Difficulty.Easy;
    int parameter = 0;

    public override LevelEditorDefines.EditorGameObjectType Type
    {
        get
        {
            return LevelEditorDefines.EditorGameObjectType.enemies;
        }
    }

    public Difficulty DifficultyLevel
    {
        get
        {
            return difficultyLevel;
        }
    }

    public int Parameter
    {
        get
        {
            return parameter;
        }
    }

    internal override float GetSelectorSize()
    {
        if(info != null)
        {
            return info.editorSelectorSize;
        }

        return base.GetSelectorSize();
    }

    public void ToggleDifficulty()
    {
        // Steps through the enum values up to 3, then returns to Easy.
        difficultyLevel = (Difficulty)((int)difficultyLevel+1);

        if ((int)difficultyLevel > 3)
            difficultyLevel = Difficulty.Easy;

        SetDifficulty(difficultyLevel);
    }

    public void ToggleParameter()
    {
        SetParameter(parameter + 1);
    }

    public void SetParameter(int value)
    {
        // Values above parameterRange.max wrap to 0. Unity's RangeInt.max is start + length, so
        // the default (0,0) keeps the parameter at 0.
        if (value > parameterRange.max)
            value = 0;

        parameter = value;

        if(labelParameter)
            labelParameter.gameObject.SetActive(value==1);
    }

    public void SetDifficulty(Difficulty newDifficulty)
    {
        difficultyLevel = newDifficulty;
        
        // The label shows the enum name followed by its numeric value plus one. Its colour is
        // looked up in Game.Defines.colorDifficulty by the same value, and the label stays hidden
        // for Easy.
        string text = difficultyLevel.ToString() + " ("+((int)difficultyLevel+1).ToString()+")";

        labelDifficulty.text = text;
        labelDifficulty.color = Game.Defines.colorDifficulty[(int)difficultyLevel];

        labelDifficulty.gameObject.SetActive(newDifficulty != Difficulty.Easy);
    }

    void Start()
    {
        SetDifficulty(difficultyLevel);
    }

    public void Setup(CreatureInfo creatureInfo)
    {
        info = creatureInfo;
        SetDifficulty(difficultyLevel);
    }
}

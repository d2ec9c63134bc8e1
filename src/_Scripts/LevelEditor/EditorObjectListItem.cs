/*
 * Adds a database index, stored by both Setup overloads, and switches for the favourite and
 * parameterized marks to the base row. The marks and the icon are optional and are skipped when
 * unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// List row of EditorObjectPanel and EditorAmbientSetter: EditorAdventureItem with a database index,
// a texture icon and favourite / parameterized marks.
public class EditorObjectListItem : EditorAdventureItem
{
    public RawImage iconTexture;
    public GameObject favoriteMark;
    public GameObject parameterizedMark;

    public TMP_Text label => labelName;
    public int DatabaseIndex { get; private set; }
    public bool Favorite => favorite;

    public void Setup(string name, Texture iconTex, int databaseIndex)
    {
        _Setup(name);
        if (iconTexture) iconTexture.texture = iconTex;
        DatabaseIndex = databaseIndex;
    }

    public void Setup(string name, Color iconColor, int databaseIndex)
    {
        // The colour overload leaves icon handling to the base class Setup and only adds the
        // index.
        Setup(name, iconColor);
        DatabaseIndex = databaseIndex;
    }

    public void SetParameterized(bool parameterized)
    {
        if (parameterizedMark) parameterizedMark.SetActive(parameterized);
    }

    public void SetFavorite(bool isFavorite, bool playSound)
    {
        // Writes the base class's favorite field, which the Favorite property reads back.
        favorite = isFavorite;
        if (favoriteMark) favoriteMark.SetActive(isFavorite);
        // The select sound plays only when playSound is true, so marks can be restored without
        // sound.
        if (playSound)
        {
            SoundPlayer.PlaySound(Game.Sounds.editorItemSelect, Random.Range(0.9f, 1.1f), 1f, SoundPlayer.SoundChannelType.ui);
        }
    }
}

/*
 * When powered, sticks player 1 to the floor tile under this object, and unsticks the player when
 * power goes off. The active flag is saved, and loading a "1" replays activation.
 */
using UnityEngine;

public class Sticker : PowerNode, ISaveable
{
    private bool active;
    private Saveable saveable = new Saveable();

    internal override void OnPowerNodeActivated()
    {
        // The rounded position indexes the wall grid with the same offsets LootGlue uses. If no
        // floor tile is found, the player is not stuck, but active is still set and saved.
        Vector3Int pos = Vector3Int.RoundToInt(transform.position);

        GameWall floor = LevelLoader.GetWall(pos.y + 3 - 1, pos.x + 63, pos.z + 63);
        
        if (floor && floor.type == GameWall.Type.floor)
        {
            Level.Player1.StickToTransform(floor.transform.parent);
        }

        active = true;

        SaveGame.FlagSaveable(this);
    }

    internal override void OnPowerNodeDeactivated()
    {
        Level.Player1.StickToTransform(null);
        active = false;
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + (active ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        if (val[1] == "1") OnPowerNodeActivated();
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}

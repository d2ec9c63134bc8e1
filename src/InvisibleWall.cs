/*
 * Toggles a wall on each activation by moving it to y -10 or back to its starting height, and then
 * asks the navmesh builder to recheck its collider. Init must run before the first toggle to
 * record that height, or the wall comes back at y 0. It saves as ID and an on/off flag. SetEnabled
 * changes only the flag and leaves the wall where it is.
 */
using UnityEngine;

public class InvisibleWall : PowerNode, ISaveable
{
    [SerializeField]
    private BoxCollider wallCollider;
    [SerializeField]
    private bool ignoreSave;

    Saveable saveable = new Saveable();

    bool enab = true;

    public bool Enabled { get => enab; }

    float startY;

    public void SetEnabled(bool enable)
    {
        enab = enable;
    }

    public void EnableCollider(bool enable)
    {
        enab = enable;

        Vector3 pos = transform.position;
        if (!enable)
        {
            pos.y = -10f;
        }
        else
        {
            pos.y = startY;
        }

        transform.position = pos;

        LocalNavMeshBuilder.Instance.CheckCollider(wallCollider);
    }

    internal override void OnPowerNodeActivated()
    {
        EnableCollider(!Enabled);

        if (!ignoreSave)
        {
            SaveGame.FlagSaveable(this);
        }
    }

    public string SaveObject()
    {
        return $"{saveable.ID}={(Enabled ? "1" : "0")}";
    }

    public void LoadObject(ref string[] val)
    {
        if(val.Length < 2)
        {
            Debug.Log("Dwma");
        }
        EnableCollider(val[1] == "1");
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    internal void Init()
    {
        startY = transform.position.y;
    }
}

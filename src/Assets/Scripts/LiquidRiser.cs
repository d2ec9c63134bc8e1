/*
 * Raises an object, with its liquid wall tiles parented to it, by parameter+1 units along the
 * wallOpening curve when powered, and lowers it back when unpowered. GatherWaters must run first
 * so that the walls are collected and reparented. Each start of motion clears their water cells in
 * the level. Each finish writes them back at the new height and asks the nav mesh builder to
 * recheck every wall collider. Progress, direction and enabled state are saved.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiquidRiser : PowerNode, ISaveable
{
    [SerializeField] private float speed = 3f;
    /// <summary>
    /// Normalized progress: 0 at startPosition and 1 at full height.
    /// </summary>
    private float path = 0f;
    private int parameter = 0;
    private int parameter2 = 2;
    [System.NonSerialized] public List<GameWall> waters = new List<GameWall>();
    private List<Vector3> startPos = new List<Vector3>();
    private Saveable saveable = new Saveable();
    private Vector3 startPosition;

    private float dir = 1f;

    private int ticksDone = 0;

    private float baseSpeed = -1f;

    /// <summary>
    /// Also keeps Update off until powered. A parameter2 of 0 cuts speed to a fifth (3 becomes
    /// 0.6); a parameter2 of 5 sets 100, which makes the move almost instant.
    /// </summary>
    public void Setup(int param1, int param2)
    {
        startPosition = transform.position;
        enabled = false;
        parameter = param1;
        parameter2 = param2;

        if (parameter2 == 0) speed *= (parameter2 + 1) * 0.2f;
        if (parameter2 == 5) speed = 100;
    }

    private System.Collections.IEnumerator DelayCheck()
    {
        yield return new WaitForSeconds(0.02f);
        CheckColliders();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            CheckColliders();
        }

        // Stops at whichever end the current direction reaches; enabled stays true, so later
        // frames keep returning here.
        if (dir > 0f && path >= 1f) return;
        if (dir < 0f && path <= 0f) return;

        path += Time.deltaTime * speed * dir;

        // path can overshoot 1 by one frame's step, so it is capped before sampling; the lower end
        // is not capped.
        float progress = Game.Defines.animationCurves.wallOpening.Evaluate(Mathf.Min(path, 1f));
        transform.position = startPosition + Vector3.up * (parameter + 1) * progress;


        if ((dir > 0f && path >= 1f) || (dir < 0f && path <= 0f))
        {
            SetWater(true);
        }
    }

    private void CheckColliders()
    {
        foreach (GameWall water in waters)
        {
            LocalNavMeshBuilder.Instance.CheckCollider(water.boxCollider);
        }
    }

    public void GatherWaters()
    {
        LevelLoader.GetLiquidWalls(Vector3Int.FloorToInt(transform.position), ref waters);
        foreach (GameWall water in waters)
        {
            water.transform.parent.parent = transform;
        }
    }

    private void SetWater(bool set)
    {
        foreach (GameWall water in waters)
        {
            // The written height is the wall parent's floored y plus 4, and tile coordinates are
            // shifted by 64 for the call.
            int height = Mathf.FloorToInt(water.transform.parent.position.y) + 3 + 1;
            LevelLoader.SetWater(new Vector2Int(water.TilePos.x + 64, water.TilePos.z + 64), height, set);
        }
        CheckColliders();
        CheckColliders();
        CheckColliders();
    }

    internal override void OnPowerNodeActivated()
    {
        SaveGame.FlagSaveable(this);

        ticksDone = 0;
        // baseSpeed is captured on the first power change, so repeated changes do not keep
        // dividing it. Dividing by the rise height keeps the average rate at baseSpeed units per
        // second: baseSpeed 3 with parameter 2 gives speed 1, which is a one-second rise of 3
        // units.
        if (baseSpeed < 0f) baseSpeed = speed;
        speed = baseSpeed / (parameter + 1);
        enabled = true;
        dir = 1f;

        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.waterMove, transform.position, 0.75f, 1f, 10f);

        SetWater(false);
    }

    internal override void OnPowerNodeDeactivated()
    {
        dir = -1f;
        enabled = true;

        ticksDone = 0;

        if (baseSpeed < 0f) baseSpeed = speed;
        speed = baseSpeed / (parameter + 1);

        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.waterMove, transform.position, 0.75f, 1f, 10f);

        SetWater(false);
    }

    public string SaveObject()
    {
        // A path of 0.37 is stored as 37 and dir as 1 or -1, e.g. ID=37=1=1.
        return saveable.ID + "=" + ((int)(path * 100)).ToString() + "=" + ((int)dir).ToString() + "=" + (enabled ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        path = int.Parse(val[1]) / 100f;
        dir = int.Parse(val[2]);
        enabled = val[3] == "1";

        // If the loaded path is already at an end, Update returns before moving the object, so the
        // position is set here; this relies on Setup having set startPosition.
        float progress = Game.Defines.animationCurves.wallOpening.Evaluate(Mathf.Min(path, 1f));
        transform.position = startPosition + Vector3.up * (parameter + 1) * progress;
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }          
}

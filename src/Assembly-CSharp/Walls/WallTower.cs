/*
 * Carries a set of walls along a closed loop through its power-node targets at a fixed speed,
 * damaging anything in front of each wall as it goes. Start places the tower and walls on the
 * first node and heads for the second. Each frame it steps along the current direction; once a
 * step makes the next node farther away, it has overshot, so it snaps onto that node, turns toward
 * the following one and plays the turn sound. Power signals pause and resume the motion.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallTower : PowerNode, ISaveable
{
    [SerializeField]
    float baseSpeed = 2f;

    [SerializeField]
    float speedFactorUnit = .5f;

    [SerializeField]
    AudioClip soundTurn;

    [SerializeField]
    AudioSource audioSource;

    Saveable saveable = new Saveable();
    Vector3 dir = Vector3.forward;

    bool powered = true;

    int nextNode;

    List<GameWall> walls = new List<GameWall>();

    Vector3 NextNodePosition
    {
        get { return targetPowerNodes[nextNode].transform.position; }
    }

    float DistanceToTarget
    {
        get { return (NextNodePosition - transform.position).magnitude; }
    }

    void Start()
    {
        if (targetPowerNodes.Count == 0)
        {
            enabled = false;
            return;
        }

        SetWallsPosition(targetPowerNodes[0].transform.position);
        MoveToNextNode();
    }

    /// <summary>
    /// p2 equal to 1 makes the tower start unpowered with its audio source off; p1 is ignored.
    /// </summary>
    public void SetParameter(int p1, int p2)
    {
        if (p2 == 1)
        {
            SetPowered(false);
        }
    }

    void Update()
    {
        if (!powered)
            return;

        float distance = DistanceToTarget;
        MoveWalls(dir * baseSpeed * Time.deltaTime);


        // Distance is measured before and after the step and only grows once the step has passed
        // the node; for example, 0.02 away with a 0.05 step leaves it 0.03 away on the far side.
        if (DistanceToTarget > distance)
        {
            SetWallsPosition(NextNodePosition);
            MoveToNextNode();
            audioSource.PlayOneShot(soundTurn);
        }

 
    }

    void MoveWalls(Vector3 moveAmount)
    {
        SetWallsPosition(transform.position + moveAmount);
 

        for (int i = 0; i < walls.Count; i++)
        {
            // Damage is applied from every wall along the travel direction on every moving frame.
            GameUtil.DamageEverythingInDirection(walls[i].transform.position, dir, .4f, .1f, 100);
        }
    }

    /// <summary>
    /// Moves each wall's parent onto the given x and z while keeping the wall's own height, so each
    /// wall needs a parent transform.
    /// </summary>
    void SetWallsPosition(Vector3 position)
    {
        foreach (GameWall wall in walls)
        {

            Component t = (Component)wall;
            Vector3 wallPos = t.transform.position;
            wallPos.x = position.x;
            wallPos.z = position.z;

            t.transform.parent.position = wallPos;
        }
        transform.position = position;
    }

    void MoveToNextNode()
    {
        nextNode++;

        // Wraps to node 0 after the last node, which closes the loop.
        if (nextNode >= PowerNodesCount)
        {
            nextNode = 0;
        }

        dir = (NextNodePosition - transform.position).normalized;
    }


    void SetPowered(bool set)
    {
        powered = set;
        audioSource.enabled = set;
    }
    #region Power Node
    internal override void OnPowerNodeActivated()
    {
        powered = true;
    }

    internal override void OnPowerNodeDeactivated()
    {
        powered = false;
    }
    #endregion
    #region Saving/Loading
    public string SaveObject()
    {
        return saveable.ID + "=" + (powered ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    #endregion

    internal void AddWall(GameWall wall)
    {
        walls.Add(wall);
    }

}

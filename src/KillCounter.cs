/*
 * Fires its targets once every enemy id added with AddEnemy has been killed. It registers with the
 * level on Start. OnEnemyKilled records every id for saving and removes listed ones from the
 * outstanding list. When that list empties, it activates its targets, unregisters and disables
 * itself, and returns true only for that final kill. possibleIds is a separate list that only
 * IsPossibleId reads.
 */
using System.Collections.Generic;

using UnityEngine;

public class KillCounter : PowerNode, ISaveable
{
    private List<string> enemyIds = new List<string>();
    private List<string> possibleIds = new List<string>();

    private List<string> enemiesKilled = new List<string>();

    Saveable saveable = new Saveable();

    private string uniqueId = "";

    public int debugTargetsLeft;

    private void Start()
    {
        Level.RegisterKillCounter(this);
    }

    public void AddPossibleId(string id)
    {
        possibleIds.Add(id);
    }

    public bool IsPossibleId(string id)
    {
        return possibleIds.Contains(id);
    }

    public void AddEnemy(string id)
    {
        enemyIds.Add(id);
        debugTargetsLeft++;
    }

    public bool RemoveEnemyId(string id)
    {
        if (enemyIds.Remove(id))
        {
            debugTargetsLeft--;
            return true;
        }

        return false;
    }

    internal bool OnEnemyKilled(string id)
    {
        SaveGame.FlagSaveable(this);
        // Ids are recorded even when they are not in the outstanding list, so they are written out
        // on save.
        enemiesKilled.Add(id);

        if (RemoveEnemyId(id))
        {
            if (enemyIds.Count == 0)
            {
                ActivatePowerNodes();
                Level.UnregisterKillCounter(this);
                enabled = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    internal override bool CanPowerNodeTargetBeAdded(PowerNode target)
    {
        //Avoid spawer triggering from counters
        if (target.GetComponent<ObjectSpawner>() != null)
        {
            // Object spawners are rejected as targets, so a finished counter cannot trigger a
            // spawner.
            return false;
        }

        return true;
    }

    internal void SetId(string uid)
    {
        uniqueId = uid;
    }

    public string SaveObject()
    {
        string val = saveable.ID + "=" + ActivatedString;

        if(enemiesKilled.Count > 0)
        {
            val += "=";
        }

        // Killed ids are joined with '*', so two kills save as "ID=activation=a*b"; with no kills
        // the third field is left out.
        for (int i = 0; i < enemiesKilled.Count; i++ )
        {
            val += enemiesKilled[i];
            if(i < enemiesKilled.Count - 1)
            {
                val += "*";
            }
        }

        return val;
    }

    public void LoadObject(ref string[] val)
    {
        SetActivationState(val[1] == "1");

        if(val.Length > 2)
        {
            string[] ids = val[2].Split("*");
            foreach (string id in ids)
            {
                // Removing a loaded id only drops it if AddEnemy has already listed it, so enemies
                // must be added before loading for saved kills to count.
                enemyIds.Remove(id);
                enemiesKilled.Add(id);
            }
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}

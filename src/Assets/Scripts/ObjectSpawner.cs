/*
 * Spawns one creature from an assigned CreatureInfo when powered, after a two-stage delay: it
 * waits bigSpawnDelay, plays a sound and a pooled effect, then waits spawnDelay before
 * instantiating. Static counters track how many non-temporary spawners started and how many
 * creatures were spawned, which gives the number still pending. Temporary spawners skip saving,
 * the level enemy tally and uid assignment. Non-temporary spawns are registered as dynamic
 * saveables. The timer, phase and spawn count are saved, so an interrupted spawn resumes.
 */
using UnityEngine;
using UnityEngine.Events;

public class ObjectSpawner : PowerNode, ISaveable
{
    public bool useFx = true;
    public GameObject spawnFxPrefab;
    public float spawnDelay = 0.5f; //delay after the fx is done
    public float bigSpawnDelay;

    public AudioClip soundSpawn;
    
    CreatureInfo enemyToSpawn = null;
    private string enemyToSpawnUid = "";

    private Saveable saveable = new Saveable();

    /// <summary>
    /// Static totals shared by every spawner and reset by ClearStats; enemiesSpawned counts
    /// temporary spawns too.
    /// </summary>
    private static int allSpawners = 0;
    private static int enemiesSpawned = 0;

    public static int UnspawnedEnemies
    {
        get { return allSpawners - enemiesSpawned; }
    }

    public static void ClearStats()
    {
        allSpawners = 0;
        enemiesSpawned = 0;
    }

    private float delayTimer = 0f;

    //0 - do nothing
    //1 - wait (delay)
    //2 - spawn
    private int phase = 0;

    private bool spawned = false;

    private UnityEvent<Creature> OnSpawned;

    private bool temporary = false;
    /// <summary>
    /// Must be called before Start, which counts the spawner only when it is not temporary.
    /// </summary>
    public void SetTemporary()
    {
        temporary = true;
    }

    private void Start()
    {
        if(!temporary)allSpawners++;
    }

    internal override void OnPowerNodeActivated()
    {
        // Activation is ignored if SetEnemy gave no enemy or the enemy has no prefab.
        if (enemyToSpawn == null) return;
        if (enemyToSpawn.prefab == null) return;

        if (!temporary)
        {
            SaveGame.FlagSaveable(this);
        }

        phase = 1;

        

    }

    private void Update()
    {
        if (phase == 0) return;

        delayTimer += Time.deltaTime;

        if (phase == 1)
        {
            if (delayTimer > bigSpawnDelay)
            {
                SoundPlayer.PlaySoundOnPosition(soundSpawn, transform.position, 1f, Random.Range(0.9f, 1.1f), 8f);
                Vector3 dir = Level.GetPlayer(0).transform.position - transform.position;
                dir.Normalize();
                // The effect appears 0.1 units from the spawner, toward player 0.
                GameObject fxObject = ObjectsPool.GetPooledObject(spawnFxPrefab, transform.position + dir * 0.1f);
                fxObject.SetActive(true);
                phase = 2;

                delayTimer = 0f;

                
            }
        }
        else if (phase == 2)
        {
            if (delayTimer > spawnDelay)
            {
                // Listeners receive the creature before it is made temporary or given its uid.
                Creature enemy = Instantiate(enemyToSpawn.prefab, transform.position, Quaternion.identity).GetComponent<Creature>();
                if (OnSpawned != null) OnSpawned.Invoke(enemy);

                if (temporary)
                {
                    enemy.SetTemporary();
                }
                else
                {
                    enemy.MoveCreature(transform.position);

                    enemy.SetUid(enemyToSpawnUid, false);
                    SaveGame.RegisterDynamicSaveable(enemy);
                    // Paired with the AddToAllEnemies call made in SetEnemy.
                    Level.TakeFromAllEnemies();
                }

                enemiesSpawned++;
                phase = 0;

                delayTimer = 0f;
            }
        }

    }

    public void SetEnemy(CreatureInfo enemy, string uid)
    {
        enemyToSpawn = enemy;
        enemyToSpawnUid = uid;

        if (!temporary) Level.AddToAllEnemies();
    }

    public string SaveObject()
    {
        // A delayTimer of 0.42 is stored as 42, and the last field is the shared static count,
        // e.g. ID=42=2=3.
        return saveable.ID + "=" + ((int)(delayTimer * 100)).ToString() + "=" + phase.ToString() + "=" + enemiesSpawned.ToString();
    }

    public void LoadObject(ref string[] val)
    {
        delayTimer = int.Parse(val[1]) / 100f;
        phase = int.Parse(val[2]);

        

        // A save with only three fields leaves the static count unchanged.
        if (val.Length >= 4)
        {
            enemiesSpawned = int.Parse(val[3]);
        }

        // Lowers the level's enemy tally, as a finished spawn does.
        Level.TakeFromAllEnemies();
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    public void RegisterOnSpawnedEvent(UnityAction<Creature> action)
    {
        if (OnSpawned == null) OnSpawned = new UnityEvent<Creature>();
        OnSpawned.AddListener(action);
    }

}

/*
 * Moves a creature to the exit node of a linked passage, or, when isExit is set, starts the
 * level-end sequence on its LevelEnd component. Start picks the target and copies ambient data,
 * music, exit sound and weather into one TransitionData, so SetAmbientData and SetWeather take
 * effect only if called before Start. Using the passage opens both ends: SetOpened switches the
 * wall tile behind the exit node to its next variant and marks the minimap. Saving stores
 * canBeUsed and playerPassed; after a load with playerPassed set, LateUpdate waits before redoing
 * SetOpened with force.
 */
using UnityEngine;

public class Passage : Interactable, ISaveable
{
    [Header("Passage Specifics")]
    [SerializeField] private Passage passageTarget;
    [SerializeField] private Transform exitNode;
    [SerializeField] private AmbientData ambientData;
    [SerializeField] private BoxCollider entranceCollider;

    [Header("Audio")]
    [Tooltip("Mesh texture is changed to this one once you go through the passage for the first time")]
    [SerializeField] private AudioClip soundTransitionIn;
    [SerializeField] private AudioClip soundTransitionOut;
    [SerializeField] private AudioClip musicToPlay;

    public bool isExit;
    private TransitionData transitionData = new TransitionData();
    private bool playerPassed;
    private Orientation orientation = Orientation.forward;
    private bool canBeUsed = true;
    private WeatherType targetWeather;
    private Saveable saveable = new Saveable();
    private int ticks;
    private bool setOpenedOnStart;

    internal override bool CanShowActionLabel()
    {
        return canBeUsed;
    }

    private void Start()
    {
        name = name + Random.Range(0, 100).ToString();
        if(isExit)
        {
            // Exit passages need no target or transition data, because Use sends them to LevelEnd
            // instead.
            return;
        }

        // A wired power node overrides the serialized target; if that node has no Passage
        // component, the target becomes null and Start returns below.
        if(PowerNodesCount > 0)
        {
            passageTarget = GetPowerNode(0).GetComponent<Passage>();
        }

        if(passageTarget == null)
        {
            return;
        }

        transitionData.targetLocation = passageTarget.exitNode;
        transitionData.ambientData = ambientData;
        transitionData.fadeInSpeed = Game.Defines.passageTransitionSpeed;
        transitionData.fadeOutSpeed = Game.Defines.passageTransitionSpeed;
        transitionData.musicToPlay = musicToPlay;
        transitionData.soundOnExit = soundTransitionOut;
        transitionData.weatherType = targetWeather;
    }

    public override bool Use(Creature creature)
    {
        if(!canBeUsed)
        {
            return false;
        }

        // The minimap is hidden and firing stops before any check below, so even a use that
        // returns false for a missing target has done both.
        Level.Player1.minimap.Show(false);
        Level.Player1.ActiveWeapon.StopFiring();

        if(isExit)
        {
            canBeUsed = false;
            GetComponent<LevelEnd>().StartEndSequence();
            return true;
        }

        // Flagged before the target check, so a use that finds no target still marks this passage
        // for saving.
        SaveGame.FlagSaveable(this);

        if(passageTarget == null)
        {
            return false;
        }
        
        // Creatures without a transitioner are moved instantly, with no sound and without opening
        // either passage.
        if(creature.transitioner == null)
        {
            creature.transform.position = transitionData.targetLocation.position;
            return true;
        }

        creature.transitioner.Warp(creature, transitionData);
        SoundPlayer.PlaySound(creature.audioSource, soundTransitionIn);

        // make sure we don't transition back ml we go through targetPassage
        passageTarget.SetOpened();
        // SetOpened returns early once playerPassed is set, so later uses of an opened passage
        // change no tiles.
        SetOpened();
        return true;
    }

    public Vector3 GetPassageLocation()
    {
        return transitionData.targetLocation.position;
    }

    public Vector3 GetExitBlockLocation()
    {
        return passageTarget.transform.position;
    }

    public Vector3 GetExitDirection()
    {
        return passageTarget.transform.forward;
    }

    /// <summary>
    /// The force argument skips the early return; LateUpdate needs it after a load, because
    /// LoadObject has already set playerPassed.
    /// </summary>
    public void SetOpened(bool force = false)
    {
        if(playerPassed && !force)
        {
            return;
        }

        playerPassed = true;
        if(!saveable.Flagged)
            SaveGame.FlagSaveable(this);

        // disable wall actions
        RaycastHit hit;
        // The default ray starts just above the exit node and points against its forward
        // direction, back into the wall behind it; up and down passages instead cast vertically
        // from the passage itself.
        Ray ray = new Ray(exitNode.position + Vector3.up * 0.1f, -exitNode.forward);
        if(orientation == Orientation.up)
        {
            ray = new Ray(transform.position + Vector3.up * 0.25f, Vector3.up);
        }
        if(orientation == Orientation.down)
        {
            ray = new Ray(transform.position + Vector3.up * 1f + Vector3.down * 0.25f, Vector3.down);
        }

        Debug.DrawRay(ray.origin, ray.direction * 1.25f, Color.white, 5f);
        // Only colliders on the editor texture layer within 1.25 units count, and the hit collider
        // is expected to carry a GameWall.
        if(Physics.Raycast(ray, out hit, 1.25f, (int)Game.Defines.layers.editorTexture))
        {
            GameWall wall = hit.collider.GetComponent<GameWall>();
            // Two triangles make one tile face, so a hit on triangle 7 maps to face 3.
            int triangleId = hit.triangleIndex / 2;
            int tile = wall.GetTileId(triangleId);
            switch (tile)
            {
                case 34: //dungeon wood wall fancy doodad
                case 96: //dungeon wood wall fancy doodad
                case 272: //dungeon wood wall fancy doodad
                case 433: //dungeon wood wall fancy doodad 
                case 583: //dungeon wood wall fancy doodad 
                case 595: //dungeon wood wall fancy doodad 
                case 597: //dungeon wood wall fancy doodad
                    // Fence and edge walls switch every side to the next tile id; other walls
                    // switch only the hit face, for example 34 becomes 35.
                    if (wall.FenceType || wall.EdgeType)
                        wall.SetTileAllSides(tile + 1);
                    else
                        wall.SetTile(tile + 1, triangleId);
                    break;
            }
            // The minimap is marked for any wall hit, not only for the listed tiles; y + 3 is the
            // same height offset that MagicField uses for minimap tiles.
            Vector3Int wallPos = Vector3Int.FloorToInt(wall.gameObject.transform.position);
            Minimap.SetMinimapTile(wallPos.x, wallPos.z, wallPos.y + 3, Minimap.TileType.passageExplored);
        }
    }

    private void OnDrawGizmos()
    {
        if(passageTarget == null)
        {
            return;
        }
        Gizmos.DrawLine(transform.position, passageTarget.transform.position);
    }

    public void SetAmbientData(AmbientData data)
    {
        ambientData = data;
    }

    /// <summary>
    /// Only up and down resize the entrance trigger; the orientation also decides which ray
    /// SetOpened casts.
    /// </summary>
    public void SetOrientation(Orientation passageOrientation)
    {
        orientation = passageOrientation;
        switch (orientation)
        {
            case Orientation.up:
                entranceCollider.size = new Vector3(0.7f, 0.25f, 0.7f);
                entranceCollider.center = new Vector3(0f, 0.75f, 0f);
                break;
            case Orientation.down:
                entranceCollider.size = new Vector3(0.7f, 0.4f, 0.7f);
                entranceCollider.center = new Vector3(0f, 0.3f, 0f);
                break;
        }
    }

    public void SetDisableWeather()
    {
        transitionData.disableWeather = true;
    }

    public void SetDisableAmbientSound()
    {
        transitionData.disableAmbientSound = true;
    }

    public void SetWeather(WeatherType type)
    {
        targetWeather = type;
    }

    public WeatherType TargetWeatherType { get { return targetWeather; } }

    /// <summary>
    /// Being targeted by any power node not tagged Passage locks this passage until
    /// OnPowerNodeActivated unlocks it.
    /// </summary>
    internal override void OnTargeted(PowerNode pointer)
    {
        if(pointer.tag == "Passage")
        {
            return;
        }
        canBeUsed = false;
    }

    internal override void OnPowerNodeActivated()
    {
        canBeUsed = true;
        // Flagged so the unlocked state is written with the next save.
        SaveGame.FlagSaveable(this);
    }

    /// <summary>
    /// Runs only after LoadObject re-enables it; otherwise it disables itself on its first late
    /// update. After a load, it forces SetOpened once ticks exceeds 50, which is the 51st late
    /// update.
    /// </summary>
    private void LateUpdate()
    {
        if(setOpenedOnStart)
        {
            ticks++;
            if(ticks > 50)
            {
                SetOpened(true);
                enabled = false;
            }
        }
        else
        {
            enabled = false;
        }
    }

    public string SaveObject()
    {
        // Format is ID=canBeUsed=playerPassed with 1 or 0, for example ID=1=0; LoadObject reads
        // val[1] and val[2] in that order.
        return saveable.ID + "=" + (canBeUsed ? "1" : "0") + "=" + (playerPassed ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        canBeUsed = val[1] == "1";
        playerPassed = val[2] == "1";

        if(playerPassed)
        {
            setOpenedOnStart = true;
            enabled = true;
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}

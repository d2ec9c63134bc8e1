/*
 * Drives one wall piece from power-node signals. A destroyer hides its target wall with sound,
 * particles and an explosion. An opener, riser or mover slides the target down, up or along this
 * object's forward axis by parameter+1 units: forward on activation, back on deactivation. Setup
 * must run first to bind the target and derive the speed. Update then advances a 0-to-1 progress
 * value through an animation curve, keeps the navmesh collider in step, and fires this node's own
 * targets when progress hits either end. Progress, direction and the enabled flag are saved and
 * restored.
 */
using Galaxy.Api;
using UnityEngine;

public class WallInteractor : PowerNode, ISaveable
{
    #region Inspector's Visible
    [Header("Effects")]
    [SerializeField]
    private ParticleInfo particlesOnActivation;

    [SerializeField]
    private int amountOfActivaitonParticles = 3;

    /// <summary>
    /// The serialized speed only seeds baseSpeed in Setup. After that, this field holds the
    /// progress rate baseSpeed/(parameter+1), set on each activation or deactivation.
    /// </summary>
    [SerializeField]
    private float speed = 3f;

    [SerializeField]
    private GameObject explosionPrefab;
    #endregion

    #region Logic

    private Type type = Type.none;
    private Transform target;
    private Vector3 startPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// Move progress from 0 (start position) to 1 (fully moved), fed through the wallOpening curve
    /// to get the offset fraction.
    /// </summary>
    private float path = 0;

    /// <summary>
    /// Speed mode used in Setup; the value 5 also makes activation and deactivation jump straight
    /// to the end position.
    /// </summary>
    private int parameter2 = 2;

    private float baseSpeed = 3f;
    /// <summary>
    /// +1 while moving toward the end position, -1 while moving back.
    /// </summary>
    private float moveDir = 1;

    /// <summary>
    /// The target travels parameter+1 units, so 0 means a one-unit move.
    /// </summary>
    private int parameter;

    /// <summary>
    /// Shared by all interactors; it caps move sounds at 3 and collapse sounds at 4. This class
    /// only increments and tests it.
    /// </summary>
    public static byte soundsPlayedInFrame = 0;

    private GameWall theWall;

    /// <summary>
    /// Per-instance save handle whose ID starts the saved string.
    /// </summary>
    private Saveable saveable = new Saveable();
    #endregion

    public enum Type
    {
        none = -1,
        destroyer = 0,
        opener = 1,
        riser = 2,
        mover = 3,
    }

    /// <summary>
    /// Disables the component so Update does nothing until a power signal arrives, and records the
    /// target's current position as the move origin.
    /// </summary>
    public void Setup(Type interactorType, GameWall wall, Transform targetWall, int param1, int param2)
    {
        baseSpeed = speed;

        type = interactorType;
        target = targetWall;
        enabled = false;
        theWall = wall;

        startPosition = targetWall.position;
        parameter = param1;
        this.parameter2 = param2;

        // Speed mode from param2: 0 halves the speed, 1 gives three quarters, 2 keeps it, and
        // above 2 multiplies by param2-1 (3 turns 3 into 6). The value 5 overrides all of that
        // with 100.
        if (type == Type.opener || type == Type.riser || type == Type.mover)
        {
            if (this.parameter2 == 0)
            {
                baseSpeed *= .5f;
            }
            if (this.parameter2 == 1)
            {
                baseSpeed *= .75f;
            }
            else if (this.parameter2 > 2)
            {
                baseSpeed *= this.parameter2 - 1;
            }

            if (this.parameter2 == 5)
            {
                baseSpeed = 100;
            }
        }

    }

    void Update()
    {
        if (type == Type.opener || type == Type.mover || type == Type.riser)
        {
            // Because speed is baseSpeed/(parameter+1), the target covers baseSpeed world units
            // per second whatever the distance; baseSpeed 3 and parameter 2 give 1 progress per
            // second over 3 units.
            path += Time.deltaTime * speed * moveDir;

            // Reaching either end stops the component and fires this node's own power targets, so
            // chained nodes run after a return as well as after an advance. This frame's pose is
            // still applied below.
            if (path <= 0 || path >= 1)
            {
                path = Mathf.Clamp(path, 0, 1);
                enabled = false;

                if (type == Type.mover || type == Type.riser || type == Type.opener)
                {
                    ActivatePowerNodes();
                }
            }

            if (target != null)
            {
                // While moving, the target's box collider is reported to the navmesh builder every
                // 0.25 s instead of every frame.
                checkTimer -= Time.deltaTime;

                if (checkTimer < 0)
                {
                    CheckCollider();
                    checkTimer = .25f;
                }
            }
        }

        if (type == Type.opener)
        {
            if (path <= 1)
            {
                // The curve value at the current progress scales the drop; parameter 1 and a curve
                // value of 1 put the target 2 units below its start.
                float y = Game.Defines.animationCurves.wallOpening.Evaluate(Mathf.Min(path, 1));

                if (target == null)
                {
                    gameObject.SetActive(false);

                    return;
                }

                Vector3 targetPos = target.transform.position;
                targetPos.y = startPosition.y - ((parameter + 1) * y);
                target.transform.position = targetPos;

                // Only the forward end plays the impact sound and writes the minimap tile back;
                // reaching 0 on the way back does neither.
                if (path >= 1)
                {
                    path = 1;
                    if (theWall && theWall.type != GameWall.Type.water)
                    {
                        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.wallHit, target.transform.position, .75f, 1, -1);
                    }
                    SetWallOnEnd();

                    return;
                }
            }
        }
        else if (type == Type.riser)
        {
            if (path <= 1)
            {
                if (target == null)
                {
                    gameObject.SetActive(false);

                    return;
                }

                float y = Game.Defines.animationCurves.wallOpening.Evaluate(Mathf.Min(path, 1));

                Vector3 targetPos = target.transform.position;
                targetPos.y = startPosition.y + ((parameter + 1) * y);

                target.transform.position = targetPos;
                if (path >= 1)
                {
                    path = 1;
                    if (theWall && theWall.type != GameWall.Type.water)
                    {
                        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.wallHit, transform.position, .75f, 1, -1);
                    }
                    SetWallOnEnd();

                    return;
                }
            }
        }
        else if (type == Type.mover)
        {
            if (target == null)
            {
                gameObject.SetActive(false);

                return;
            }

            float y = Game.Defines.animationCurves.wallOpening.Evaluate(Mathf.Min(path, 1));

            Vector3 targetPos = target.transform.position;
            // The dominant horizontal component of this object's forward picks the axis, and its
            // sign picks the direction. A forward near neither axis leaves the target in place.
            if (Mathf.Abs(transform.forward.z) > .5)
            {
                targetPos.z = startPosition.z + ((parameter + 1) * y * Mathf.Sign(transform.forward.z));
            }
            else if (Mathf.Abs(transform.forward.x) > .5)
            {
                targetPos.x = startPosition.x + ((parameter + 1) * y * Mathf.Sign(transform.forward.x));
            }

            target.transform.position = targetPos;
            if (path >= 1)
            {
                path = 1;
                enabled = false;
                if (theWall && theWall.type != GameWall.Type.water)
                {
                    SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.wallHit, transform.position, .75f, 1, -1);
                }
                SetWallOnEnd();
            }
        }
    }

    void SetWallOnEnd()
    {
        // Writes a wall tile back only when the target ends at floor height 0. A lowered or raised
        // wall keeps the tile that was cleared when the move started.
        if (theWall)
        {
            Vector3Int pos = Vector3Int.RoundToInt(target.position);
            // Flooring y means a wall part-way below 0 counts as below the floor instead of
            // rounding up to 0.
            pos.y = Mathf.FloorToInt(target.position.y);

            if (pos.y == 0)
            {
                // The layer is y+3; fence walls get tile type 4 and other walls get 3.
                Level.GetPlayer(0).minimap.SetTileAndApply(pos.x, pos.z, pos.y + 3, (Minimap.TileType)(theWall.FenceType ? 4 : 3));
            }
        }
    }

    float checkTimer;
    BoxCollider wallCollider;

    /// <summary>
    /// Starts the return move: the tile is cleared, the direction reverses, and the save system is
    /// told this object changed.
    /// </summary>
    internal override void OnPowerNodeDeactivated()
    {
        if (type == Type.opener || type == Type.riser || type == Type.mover)
        {
            speed = baseSpeed / (parameter + 1);
            SaveGame.FlagSaveable(this);
            enabled = true;

            moveDir = -1;

            Vector3Int pos = Vector3Int.RoundToInt(target.position);
            pos.y = Mathf.FloorToInt(target.position.y);
            Level.GetPlayer(0).minimap.SetTileAndApply(pos.x, pos.z, pos.y + 3, Minimap.TileType.hole);
            // Mode 5 snaps the target straight back to its start. With progress 0 and the
            // component enabled, the next Update steps below 0, stops the component and fires this
            // node's targets.
            if (parameter2 == 5)
            {
                path = 0;
                if (type == Type.opener)
                {
                    Vector3 targetPos = target.transform.position;
                    targetPos.y = startPosition.y;
                    target.transform.position = targetPos;
                }
                if (type == Type.riser)
                {
                    Vector3 targetPos = target.transform.position;
                    targetPos.y = startPosition.y;
                    target.transform.position = targetPos;
                }
                if (type == Type.mover)
                {
                    Vector3 targetPos = target.transform.position;
                    // Only the axis the forward points along is reset; the other coordinate is
                    // left as it is.
                    if (Mathf.Abs(transform.forward.x) > .5f)
                    {
                        targetPos.x = startPosition.x;
                    }
                    if (Mathf.Abs(transform.forward.z) > .5f)
                    {
                        targetPos.z = startPosition.z;
                    }
                    target.transform.position = targetPos;
                }

                if(theWall)
                {
                    Vector3Int pos2 = Vector3Int.RoundToInt(target.position);
                    pos2.y = Mathf.FloorToInt(target.position.y);

                    Level.GetPlayer(0).minimap.SetTileAndApply(pos2.x, pos2.z, pos2.y + 3, (Minimap.TileType)(theWall.FenceType ? 4 : 3));
                }

                return;
            }

            // Move sounds play at the start position, with water walls using their own sound, and
            // only while the shared counter is below 3.
            if (soundsPlayedInFrame < 3)
            {
                if (theWall)
                {
                    if (theWall.type == GameWall.Type.water)
                        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.waterMove, startPosition, .75f, 1, -1);
                    else
                        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.wallMove, startPosition, .75f, 1, -1);
                }
                soundsPlayedInFrame++;
            }
        }
    }

    internal override void OnPowerNodeActivated()
    {
        if (type == Type.destroyer)
        {
            if (target == null)
            {
                Debug.Log("Ooops, a happy accident!");
                return;
            }
            // Takes the wall's collider out of the navmesh build sources before the wall is
            // hidden.
            LocalNavMeshBuilder.Instance.RemoveBuildSource(target.GetComponent<BoxCollider>());
            if (target != null)
            {
                if (soundsPlayedInFrame < 4)
                {
                    SoundPlayer.PlaySoundOnPosition(Game.Sounds.wallCollapse, target.position);
                    soundsPlayedInFrame++;
                }
            }

            SpawnParticles(particlesOnActivation, amountOfActivaitonParticles);

            // The explosion spawns at a random point near this object.
            Instantiate(explosionPrefab, GameUtil.RandomPositionInRange(transform.position, .25f, .25f), Quaternion.identity);

            if (target != null)
            {
                target.gameObject.SetActive(false);
            }

            // Hides this interactor too, so a destroyer acts once; flagging it lets the loaded
            // state hide both again.
            gameObject.SetActive(false);

            SaveGame.FlagSaveable(this);
        }


        if (type == Type.opener || type == Type.riser || type == Type.mover)
        {
            // Without a target nothing moves; an empty object named after the type is left at this
            // position as a marker.
            if (target == null)
            {
                GameObject go = new GameObject("ERROR-" + type.ToString());
                go.transform.position = transform.position;
                return;
            }
            speed = baseSpeed / (parameter + 1);
            enabled = true;

            SaveGame.FlagSaveable(this);

            moveDir = 1;

            Vector3Int pos = Vector3Int.RoundToInt(target.position);
            pos.y = Mathf.FloorToInt(target.position.y);
            Level.GetPlayer(0).minimap.SetTileAndApply(pos.x, pos.z, pos.y + 3, Minimap.TileType.hole);
            // Mode 5 jumps the target straight to its full offset. With progress 1 and the
            // component enabled, the next Update steps past 1, stops, fires this node's targets,
            // and runs the end-of-move sound and tile update.
            if (parameter2 == 5)
            {
                path = 1;
                if (type == Type.opener)
                {
                    Vector3 targetPos = target.transform.position;
                    targetPos.y = startPosition.y - (parameter + 1);
                    target.transform.position = targetPos;
                }
                if (type == Type.riser)
                {
                    Vector3 targetPos = target.transform.position;
                    targetPos.y = startPosition.y + (parameter + 1);
                    target.transform.position = targetPos;
                }
                if (type == Type.mover)
                {
                    Vector3 targetPos = target.transform.position;
                    if (Mathf.Abs(transform.forward.x) > .5f)
                    {
                        targetPos.x = startPosition.x + ((parameter + 1) * Mathf.Sign(transform.forward.x));
                    }
                    if (Mathf.Abs(transform.forward.z) > .5f)
                    {
                        targetPos.z = startPosition.z + ((parameter + 1) * Mathf.Sign(transform.forward.z));
                    }
                    target.transform.position = targetPos;
                }

                if (theWall)
                {
                    Vector3Int pos2 = Vector3Int.RoundToInt(target.position);
                    pos2.y = Mathf.FloorToInt(target.position.y);

                    Level.GetPlayer(0).minimap.SetTileAndApply(pos2.x, pos2.z, pos2.y + 3, (Minimap.TileType)(theWall.FenceType ? 4 : 3));
                }

                return;
            }

            if (soundsPlayedInFrame < 3)
            {
                if (theWall)
                {
                    if (theWall.type == GameWall.Type.water)
                        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.waterMove, startPosition, .75f, 1, -1);
                    else
                        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.wallMove, startPosition, .75f, 1, -1);
                }
                soundsPlayedInFrame++;
            }
        }
    }

    #region Methods

    /// <summary>
    /// Spawns the given number of pooled particles around a point 0.4 above this object, jittered
    /// by up to 0.35 on x and z and 0.25 on y. Null particles spawn nothing.
    /// </summary>
    void SpawnParticles(ParticleInfo particles, int amount)
    {
        if (particles == null)
            return;

        float randX = .35f;
        float randY = .25f;
        for (int i = 0; i < amount; i++)
        {
            Vector3 pos = transform.position + Vector3.up * .4f;
            pos.x += Random.Range(-randX, randX);
            pos.z += Random.Range(-randX, randX);
            pos.y += Random.Range(-randY, randY);

            ObjectsPool.Spawn_ParticleSmall(particles, pos);
        }
    }

    #endregion

    #region Saving/Loading
    /// <summary>
    /// Format is ID=progress*100=direction=enabled. For example, progress 0.456, moving back while
    /// running, gives ID=45=-1=1, since progress is truncated to hundredths.
    /// </summary>
    public string SaveObject()
    {
        return saveable.ID + "=" +
            ((int)( path * 100)).ToString() + "=" +
            ((int)moveDir).ToString() + "=" +
            (enabled ? "1" : "0");
    }


    /// <summary>
    /// Reads progress, direction and enabled from fields 1 to 3, in the order SaveObject writes
    /// them, then rebuilds the pose from them. Setup must already have bound the target.
    /// </summary>
    public void LoadObject(ref string[] val)
    {
        if (val.Length < 2)
            return;

        path = int.Parse(val[1]) / 100f;
        moveDir = int.Parse(val[2]);
        enabled = val[3] == "1" ? true : false;

        // Speed is not saved, so a move that is still running gets the same rate activation would
        // set.
        if (enabled)
        {
            speed = baseSpeed / (parameter + 1);
        }

        // Recomputes the target pose with the same curve and offsets as Update, so the wall
        // appears where it was when saved.
        float y = Game.Defines.animationCurves.wallOpening.Evaluate(Mathf.Min(path, 1));

        if (type == Type.opener)
        {
            Vector3 targetPos = target.transform.position;
            targetPos.y = startPosition.y + ((parameter + 1) * y * -1);
            target.transform.position = targetPos;
        }
        if (type == Type.riser)
        {
            Vector3 targetPos = target.transform.position;
            targetPos.y = startPosition.y + ((parameter + 1) * y);
            target.transform.position = targetPos;
        }
        if (type == Type.mover)
        {
            Vector3 targetPos = target.transform.position;
            if (Mathf.Abs(transform.forward.x) > .5f)
            {
                targetPos.x = startPosition.x + ((parameter + 1) * y * Mathf.Sign(transform.forward.x));
            }
            if (Mathf.Abs(transform.forward.z) > .5f)
            {
                targetPos.z = startPosition.z + ((parameter + 1) * y * Mathf.Sign(transform.forward.z));
            }
            target.transform.position = targetPos;
        }

        // Refreshes the navmesh collider for the restored pose.
        CheckCollider();

        // A saved destroyer is restored to its destroyed state whatever the parsed fields hold.
        if (type == Type.destroyer)
        {
            if (target != null)
            {
                target.gameObject.SetActive(false);
            }

            gameObject.SetActive(false);

            LocalNavMeshBuilder.Instance.RemoveBuildSource(target.GetComponent<BoxCollider>());
        }
    }

    void CheckCollider()
    {
        // Looks the collider up on the target lazily and caches it; if there is none, nothing is
        // sent to the navmesh builder.
        if (wallCollider == null)
        {
            wallCollider = target.GetComponent<BoxCollider>();
        }

        if (wallCollider)
        {
            LocalNavMeshBuilder.Instance.CheckCollider(wallCollider);
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
    #endregion
}

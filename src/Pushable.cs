/*
 * Lets the player push a block, which then slides in a straight line until a raycast finds solid
 * collision ahead. Use starts the slide only when the block is idle and the space one unit ahead
 * is free. FixedUpdate advances it and snaps it to the obstacle when stopped, while Update emits
 * smoke at intervals. The minimap marks the start tile as a hole and the end tile as a wall.
 * Position, state and direction are saved, so a block can resume sliding after a load.
 */
using UnityEngine;

public class Pushable : Interactable, ISaveable {
    enum State {
        idle,
        moving
    }

    /// <summary>
    /// Slide speed in units per second.
    /// </summary>
    readonly float speed = 1.25f;

    Vector3 moveDirection = Vector3.zero;
    State state;
    float fxTimer;
    Vector3 originPosition;

    LayerMask layerMaskDefault = 0;

    Saveable saveable = new Saveable();

    void Start() {
        layerMaskDefault = LayerMask.NameToLayer("Default");
    }

    void Update() {
        // The smoke timer starts at 0.125 in Use, so the first puff comes 0.125 s into the slide
        // and then one every 0.25 s, each also refreshing the local nav mesh around the box.
        if (IsMoving()) {
            fxTimer += Time.deltaTime;
            if (fxTimer >= 0.25f) {
                GameObject smoke = ObjectsPool.GetPooledObject(Game.Defines.smokeSplashFx);
                smoke.transform.position = transform.position - moveDirection * 0.3f + Vector3.down * 1.1f;
                fxTimer = 0;
                LocalNavMeshBuilder.Instance.CheckCollider(GetComponent<BoxCollider>());

            }

        }
    }

    private void FixedUpdate() {
        if (!IsMoving())
            return;

        Vector3 start = transform.position;
        Ray ray = new Ray(start, moveDirection);

        float stepDistance = speed * Time.deltaTime;
        Debug.DrawRay(start, moveDirection * (0.5f + stepDistance), Color.red);

        // The ray reaches half a unit beyond this step, the block's half-size, and the block's own
        // collider is skipped.
        RaycastHit[] hits = Physics.RaycastAll(ray, 0.5f + stepDistance, (int)Game.Defines.layers.solidCollision);
        foreach (RaycastHit hit in hits) {
            if (hit.collider.gameObject == gameObject)
                continue;

            // Stops with the block face flush against the obstacle by backing off half a unit from
            // the hit point.
            transform.position = hit.point - moveDirection * 0.5f;

            state = State.idle;
            OnStopMoving();
            return;
        }

        transform.position += moveDirection * stepDistance;
    }

    private void OnStopMoving() {
        // The Vector3 arguments convert to Vector2, so only x and y count toward the 5-unit shake
        // range.
        if (Vector2.Distance(transform.position, Level.GetPlayer(0).transform.position) < 5)
        {
            CameraShake.Shake(0.015f, 0.04f, 0.1f);
        }
        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.wallHit, transform.position, 0.75f);

        // The minimap row comes from the floored height plus 3, with x and z rounded to whole
        // tiles.
        Level.GetPlayer(0).minimap.SetTileAndApply(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z), Mathf.FloorToInt(transform.position.y) + 3, Minimap.TileType.wall);
        LocalNavMeshBuilder.Instance.CheckCollider(GetComponent<BoxCollider>());
    }

    /// <summary>
    /// Returns false while already moving or when something solid lies within one unit in the push
    /// direction. Otherwise it starts the slide, flags the object for saving and marks the vacated
    /// tile as a hole.
    /// </summary>
    public override bool Use(Vector3 pushDirection) {
        LocalNavMeshBuilder.Instance.CheckCollider(GetComponent<BoxCollider>());
        originPosition = transform.position;
        if (IsMoving())
            return false;

        if (!CanMoveInDirection(pushDirection.normalized))
            return false;

        fxTimer = 0.125f;
        moveDirection = pushDirection.normalized;
        state = State.moving;
        SaveGame.FlagSaveable(this);
        SoundPlayer.PlaySoundOnPosition(SoundPlayer.SoundBank.wallMove, transform.position, 0.75f)
            .SetParent(transform, true);
        SoundPlayer.PlaySound(SoundPlayer.SoundBank.wallPush, 0.75f, 1f);
        GameUtil.Blink(Color.white);
        Level.GetPlayer(0).minimap.SetTileAndApply(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z), Mathf.FloorToInt(transform.position.y) + 3, Minimap.TileType.hole);
        ActivatePowerNodes();
        return true;
    }

    public bool CanMoveInDirection(Vector3 direction) {
        RaycastHit[] hits = Physics.RaycastAll(transform.position, direction * 1f, 1f, (int)Game.Defines.layers.solidCollision);
        foreach (RaycastHit hit in hits) {
            if (hit.collider.gameObject == gameObject)
                continue;

            return false;
        }

        return true;
    }

    bool IsMoving() {
        return state == State.moving;
    }

    internal override bool CanShowActionLabel()
    {
        return false;
    }

    /// <summary>
    /// Fields are ID, activation flag, state, position and direction; LoadObject reads them from
    /// indices 1 to 4.
    /// </summary>
    public string SaveObject() {
        return saveable.ID + "=" + ActivatedString + "=" + ((int)state).ToString() + "=" +
            SaveGame.Vector3ToString(transform.position, "*") + "=" + SaveGame.Vector3ToString(moveDirection, "*");
    }

    public void LoadObject(ref string[] val) {
        SetActivationState(val[1] == "1");

        state = (State)int.Parse(val[2]);
        transform.position = SaveGame.StringToVector3(val[3], "*");
        moveDirection = SaveGame.StringToVector3(val[4], "*");
    }

    public Saveable GetSaveable() {
        return saveable;
    }
}

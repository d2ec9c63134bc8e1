/*
 * Shows a minimap waypoint and enables its trigger when powered. It completes once the player is
 * in range with a clear line toward them: it sets state 2, fires the target nodes, removes the
 * waypoint and deactivates the object. Powering off also retires it, but without firing the
 * targets.
 */
using UnityEngine;
using static Game;

public class Waypoint : PowerNode, ISaveable
{
    /// <summary>
    /// 0 means not yet activated, 1 active and 2 finished or switched off; saved as the second
    /// field.
    /// </summary>
    private byte state;
    [SerializeField] private Transform trigger;

    private bool playerInRange;

    private RectTransform wp;

    internal override void OnPowerNodeActivated()
    {
        SaveGame.FlagSaveable(this);

        wp = Minimap.SetWaypoint(transform.position);

        trigger.gameObject.SetActive(true);
        state = 1;
    }

    internal override void OnPowerNodeDeactivated()
    {
        state = 2;
        trigger.gameObject.SetActive(false);

        if (wp != null) Minimap.RemoveWaypoint(wp);
    }

    Saveable saveable = new Saveable();

    public string SaveObject()
    {
        return saveable.ID.ToString() + "=" + state.ToString();
    }

    public void LoadObject(ref string[] val)
    {
        state = byte.Parse(val[1]);

        // Only state 1 rebuilds the minimap marker; states 0 and 2 just hide the trigger.
        if (state == 1) OnPowerNodeActivated();
        else trigger.gameObject.SetActive(false);
    }

    void Update()
    {
        if (!playerInRange) return;

        Vector3 s = transform.position + Vector3.up * 0.1f;
        Vector3 dir = (Level.Player1.transform.position - s).normalized;

        // Casts 2 units from just above the waypoint toward the player against solid geometry; no
        // hit counts as reached.
        if (!UnityEngine.Physics.Raycast(s, dir, 2f, (int)Defines.layers.solidCollision))
        {
            Debug.DrawLine(s, Level.Player1.transform.position, Color.green, 5f);
            state = 2;
            trigger.gameObject.SetActive(false);
            ActivatePowerNodes();
            if (wp != null) Minimap.RemoveWaypoint(wp);
            gameObject.SetActive(false);
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }

    public void OnPlayerEnter()
    {
        // Entering the trigger before activation is ignored, so an unpowered waypoint never
        // completes.
        if (state == 0) return;
        playerInRange = true;
    }

    public void OnPlayerExit()
    {
        playerInRange = false;
    }
}

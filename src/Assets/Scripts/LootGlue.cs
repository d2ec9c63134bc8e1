/*
 * On Start, parents each pickup within 0.5 units to the floor tile directly under it, so the
 * pickup moves with that tile. Pickups with no floor tile under them, or too low for the lookup,
 * stay where they are.
 */
using System.Collections.Generic;
using UnityEngine;

public class LootGlue : PowerNode
{
    private bool active;
    private List<Pickup> pickups = new List<Pickup>();

    private void Start()
    {
        Level.GetPickupsInRange(ref pickups, transform.position, 0.5f);

        foreach (Pickup pickup in pickups)
        {
            Vector3Int pos = Vector3Int.RoundToInt(pickup.transform.position);

            // x and z are rounded to the nearest tile but y is floored, so a pickup resting
            // slightly above a level still maps to that level.
            pos.y = Mathf.FloorToInt(pickup.transform.position.y);

            if (pos.y + 3 - 1 < 0) continue;

            GameWall floor = LevelLoader.GetWall(pos.y + 3 - 1, pos.x + 63, pos.z + 63);


            if (floor && floor.type == GameWall.Type.floor)
            {
                pickup.transform.SetParent(floor.transform.parent);
            }
        }
    }
}

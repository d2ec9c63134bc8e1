/*
 * Emits a repeating falling drop. After a random wait the drop appears above the emitter and falls
 * at a random speed. Once it passes below the emitter it hides, spawns a pooled splash animation
 * and plays a splash sound at a slightly raised random pitch. Only one drop is in flight at a
 * time, because the countdown runs only while it is hidden.
 */
using UnityEngine;

public class WaterDrip : MonoBehaviour
{
    [SerializeField]
    Transform drop;

    [SerializeField]
    GameObject splashFX;

    [SerializeField]
    AudioClip waterSplash;

    [SerializeField]
    RangeFloat frequency = new RangeFloat(3, 6);

    [SerializeField]
    RangeFloat speed = new RangeFloat(5, 5);

    float timer;
    float dropSpeed = 1;


    void Start()
    {
        // A random first delay between 0 and the maximum interval keeps several drips out of step.
        timer = Random.Range(0, frequency.max);
        drop.gameObject.SetActive(false);

        dropSpeed = speed.Random;
    }

    void Update()
    {
        if (!drop.gameObject.activeSelf)
        {
            timer -= Time.deltaTime;

            if (timer < 0)
            {
                RaycastHit info;

                // Looks up to 6 units above for a wall-layer ceiling to start the drop from; with
                // no hit, the drop goes to world position (0, 6, 0).
                Physics.Raycast(transform.position, Vector3.up, out info, 6, (int)Game.Defines.layers.wall);

                if (info.collider)
                {
                    drop.transform.position = info.point;
                }
                else
                {
                    drop.transform.position = Vector3.up * 6;
                }

                dropSpeed = speed.Random;

                drop.gameObject.SetActive(true);

                // A wall hit below, within 6 units, replaces the start point with that hit point.
                Physics.Raycast(transform.position, Vector3.down, out info, 6, (int)Game.Defines.layers.wall);

                if (info.collider)
                {
                    drop.transform.position = info.point;
                }

            }
        }
        else
        {
            drop.transform.position += Vector3.down * dropSpeed * Time.deltaTime;
            if (drop.transform.position.y < transform.position.y)
            {
                drop.gameObject.SetActive(false);
                // The next wait is drawn from the frequency range, 3 to 6 seconds by default.
                timer = frequency.Random;

                GameObject go = ObjectsPool.GetPooledObject(splashFX, transform.position);
                if (go)
                {
                    go.gameObject.SetActive(true);
                    go.GetComponent<MeshAtlasAnimation>().PlayAnimation("default", null);
                }

                SoundPlayer.PlaySoundOnPosition(waterSplash, transform.position, 1, Random.Range(1, 1.2f), -1);
            }
        }
    }
}

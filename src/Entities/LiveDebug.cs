/*
 * Debug helper whose ToggleCamera swaps between the main and free-roam camera rigs, moving the
 * HUD, the weather follow target and billboard facing to whichever rig is active.
 */
using UnityEngine;

public class LiveDebug : MonoBehaviour
{
    [SerializeField]
    private Transform main;
    [SerializeField]
    private Transform roam;
    [SerializeField]
    private FollowTransform weatherFollowTransform;
    [SerializeField]
    private Transform[] hudElements;
    [SerializeField]
    private PickupInfo[] debugItems;
    [SerializeField]
    private Transform trailerCanvas;
    [SerializeField]
    private Hud hud;
    [SerializeField]
    private GameObject hat;
    [SerializeField]
    private GameObject iceSpike;
    [SerializeField]
    private ParticleInfo[] particles;
    [SerializeField]
    private CreatureInfo fakeBaron;
    private int curentParticle;

    void Start()
    {

    }

    void Update()
    {

    }

    public void ToggleCamera()
    {
        roam.gameObject.SetActive(!roam.gameObject.activeSelf);
        main.gameObject.SetActive(!main.gameObject.activeSelf);

        // Holding Left Shift while returning to the main rig moves Player1 to the roam rig's x and
        // z, keeping the player's own height.
        if (Input.GetKey(KeyCode.LeftShift) && main.gameObject.activeSelf)
        {
            Vector3 newPos = Level.Player1.transform.position;
            newPos.x = roam.transform.position.x;
            newPos.z = roam.transform.position.z;
            Level.Player1.MovePlayer(newPos);
        }


        // HUD elements are shown only while the main rig is active.
        foreach (Transform t in hudElements)
            t.gameObject.SetActive(main.gameObject.activeSelf);

        weatherFollowTransform.SetTarget(roam.gameObject.activeSelf ? roam : main);
        Billboard.player = main.gameObject.activeSelf ? main.transform : roam.transform;
    }
}

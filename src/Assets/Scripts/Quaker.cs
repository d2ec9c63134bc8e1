/*
 * Shakes the camera once when powered, then hides or destroys itself. Setup adds 1 to both
 * parameters, so values of zero still produce a shake.
 */
using UnityEngine;

public class Quaker : PowerNode
{
    public float timeBit = 0.5f;
    public float strengthBit = 0.02f;
    public bool destroyOnTrigger;
    public bool multiUse;
    int param1, param2;

    public void Setup(int p1, int p2)
    {
        param1 = p1 + 1;
        param2 = p2 + 1;
    }

    private void Start()
    {
        enabled = false;
    }

    internal override void OnPowerNodeActivated()
    {
        // Once inactive, the quaker fires again only if multiUse is set.
        if (!gameObject.activeSelf && !multiUse) return;

        // p1 0 and p2 1 give a strength of 0.02 lasting 1 second.
        CameraShake.Shake(strengthBit * param1, 0.05f, timeBit * param2);

        if (destroyOnTrigger) Destroy(gameObject);
        else gameObject.SetActive(false);
    }
}

using UnityEngine;

// Shakes the main camera through a TransformShake on a pivot placed between the camera and its parent,
// so the camera's own local position (height, head bob) is left to its owners.
public static class CameraShake
{
    private static TransformShake shaker;

    public static void Shake()
    {
        Shake(0.02f, 0.05f, 0.2f);
    }

    public static void Shake(ShakeInfo info, float factor)
    {
        if (info == null || !info.doShake) return;
        Shake(info.strength * factor, info.frequency, info.duration);
    }

    public static void Shake(float strength, float frequency, float duration)
    {
        TransformShake s = GetShaker();
        if (s == null || strength <= 0f) return;
        s.Shake(duration, strength, frequency);
    }

    private static TransformShake GetShaker()
    {
        Camera camera = Camera.main;
        if (camera == null) return null;
        if (shaker != null && camera.transform.IsChildOf(shaker.transform)) return shaker;

        shaker = camera.GetComponentInParent<TransformShake>();
        if (shaker != null) return shaker;

        Transform cam = camera.transform;
        Transform pivot = new GameObject("CameraShake").transform;
        pivot.SetParent(cam.parent, false);
        pivot.localPosition = Vector3.zero;
        pivot.localRotation = Quaternion.identity;
        pivot.localScale = Vector3.one;
        pivot.SetSiblingIndex(cam.GetSiblingIndex());
        cam.SetParent(pivot, false);
        shaker = pivot.gameObject.AddComponent<TransformShake>();
        return shaker;
    }
}

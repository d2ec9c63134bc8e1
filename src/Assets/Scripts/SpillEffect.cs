/*
 * Grows targetTransform evenly from startSpillAmount to full scale, shaded by the level light at
 * its position, then removes only this component.
 */
using UnityEngine;

public class SpillEffect : MonoBehaviour
{
    public float spillSpeed = 2.5f;
    public Transform targetTransform;
    [Range(0f, 1f)] public float startSpillAmount;

    float time;

    void Start()
    {
        time = startSpillAmount;
        targetTransform.localScale = Vector3.one * time;

        MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>();

        if (meshRenderer)
        {
            GameUtil.SetMeshRendererShade(meshRenderer, LevelLoader.GetShadeValue(transform.position));
        }
    }

    void Update()
    {
        // Scale reaches 1 after (1 - start) / spillSpeed seconds: from a start of 0 at speed 2.5,
        // that takes 0.4 seconds.
        time += Time.deltaTime * spillSpeed;

        targetTransform.localScale = Vector3.one * Mathf.Clamp(time, 0f, 1f);

        if (time >= 1)
        {
            // Destroy(this) removes the script and leaves the object at full scale.
            Destroy(this);
        }
    }
}

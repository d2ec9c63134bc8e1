/*
 * Adds its light stamp to the shared Lighting texture on Start unless it is already disabled, and
 * removes or re-adds the stamp on Disable and Enable. Each call passes the same position, range,
 * texture and height factor, so a removal subtracts exactly what was added.
 */
using UnityEngine;

public class RetroLight : MonoBehaviour
{
    [SerializeField] private Texture2D lightTexture;
    [SerializeField] private int size = 1;
    [SerializeField] private bool flikckering = true;

    [SerializeField] private Transform node;

    private bool wasSet;
    private int factor;

    private bool disabled;

    internal void SetTexture(Texture2D tex, int param)
    {
        lightTexture = tex;

        flikckering = param >= 1 ? true : false;
    }

    public bool Lit
    {
        get { return !disabled; }
    }

    private void Start()
    {
        if (node == null)
            node = transform;

        // The height factor comes from the floored y: y -1.5 gives 2, which dims the stamp to 0.4.
        factor = Mathf.Abs(Mathf.FloorToInt(node.position.y));

        if (!disabled)
        {
            Lighting.SetLight(node.position, (size <= 1) ? 1 : 2, lightTexture,
                factor, true);
            wasSet = true;
        }
    }

    internal void Disable()
    {
        // wasSet keeps Disable from subtracting a stamp that was never added, such as when it runs
        // before Start.
        if (wasSet)
        {
            Lighting.SetLight(node.position, (size <= 1) ? 1 : 2, lightTexture, factor, false);
            wasSet = false;
        }
        disabled = true;
    }

    internal void Enable()
    {
        Lighting.SetLight(node.position, (size <= 1) ? 1 : 2, lightTexture, factor, true);
        wasSet = true;
        disabled = false;
    }
}

/*
 * Acts as a trigger volume that fires its power node targets when an object with validTag enters,
 * or any object if validTag is empty. After firing it disables its box collider, so it acts only
 * once. Being targeted by another node hides it, and its own activation shows it again. Its state
 * is saved as ID, activation flag and active flag.
 */
using UnityEngine;

[System.Serializable]
public class AreaTrigger : PowerNode, ISaveable
{
    [SerializeField]
    private BoxCollider boxCollider;
    public string validTag = "";

    private Saveable saveable = new Saveable();

    private void Start()
    {
        if (boxCollider == null)
        {
            // If no collider is assigned in the inspector, the box collider on this object is
            // used.
            boxCollider = GetComponent<BoxCollider>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!string.IsNullOrEmpty(validTag) && other.tag != validTag)
        {
            return;
        }

        SaveGame.FlagSaveable(this);
        ActivatePowerNodes();
        boxCollider.enabled = false;
    }

    private static Color debugBox = new Color(0.7f, 0.7f, 1f, 0.5f);

    private void OnDrawGizmos()
    {
        Gizmos.color = debugBox;
        Gizmos.DrawCube(transform.transform.position + Vector3.up * 0.5f, Vector3.one * 0.9f);
    }

    internal override void OnPowerNodeActivated()
    {
        gameObject.SetActive(true);
        SaveGame.FlagSaveable(this);
    }

    internal override void OnTargeted(PowerNode pointer)
    {
        gameObject.SetActive(false);
    }

    public void SetSizeParameter(int param1)
    {
        Vector3 size = Vector3.one;

        // Values up to 2 lengthen only x (0, 1 and 2 give widths 1, 2 and 3); higher values grow x
        // and z together, so 3 gives 2x2 and 4 gives 3x3.
        if (param1 <= 2)
        {
            size += Vector3.right * param1;
        }
        else
        {
            size += Vector3.one * (param1 - 2);
        }

        size.y = 1;

        boxCollider.size = size;
        // The centre is offset by half the extra size, so the box grows from this object toward +x
        // and +z; a width of 3 puts the centre x at 1.
        boxCollider.center = new Vector3((size.x - 1) * 0.5f, 0.5f, (size.z - 1) * 0.5f);
    }

    public string SaveObject()
    {
        return saveable.ID + "=" + ActivatedString + "=" + (gameObject.activeSelf ? "1" : "0");
    }

    public void LoadObject(ref string[] val)
    {
        SetActivationState(val[1] == "1");
        gameObject.SetActive(val[2] == "1");

        // A trigger that was already activated keeps its collider off after loading, so it cannot
        // fire again.
        if (_activated)
        {
            boxCollider.enabled = false;
        }
    }

    public Saveable GetSaveable()
    {
        return saveable;
    }
}

/*
 * Switches the music player to a stored layer when a collider with the matching tag enters, or any
 * collider if validTag is empty, and also when the power node is activated.
 */
using UnityEngine;

[System.Serializable]
public class MusicTrigger : PowerNode
{
    public string validTag = "";
    [SerializeField]
    Collider triggerCollider;
    MusicPlayer.MusicLayer layer;

    void Start()
    {
        if(triggerCollider == null)
        {
            triggerCollider = GetComponent<Collider>();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!string.IsNullOrEmpty(validTag) && other.tag != validTag)
            return;

        MusicPlayer.SwitchLayer(layer);
    }

    internal override void OnPowerNodeActivated()
    {
        MusicPlayer.SwitchLayer(layer);
    }

    internal override void OnTargeted(PowerNode pointer)
    {
    }

    public void SetParameter(int param)
    {
        // Clamped to 0 to 2, so the cast always yields one of the first three layer values.
        param = Mathf.Clamp(param, 0, 2);
        layer = (MusicPlayer.MusicLayer)param;
    }
}

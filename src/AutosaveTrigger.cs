/// <summary>
/// Triggers an autosave each time this power node is activated.
/// </summary>
public class AutosaveTrigger : PowerNode
{
    internal override void OnPowerNodeActivated()
    {
        SaveGame.AutoSave();
    }
}

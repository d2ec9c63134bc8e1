/// <summary>
/// Unlocks the achievement whose name was given through SetAchievement when this power node
/// activates.
/// </summary>
public class AchievementActor : PowerNode
{
    private string achievement = "";

    public void SetAchievement(string val)
    {
        achievement = val;
    }

    internal override void OnPowerNodeActivated()
    {
        ZENVOTRO.Achievements.Achieve(achievement);
    }
}

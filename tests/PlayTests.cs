using Xunit;

// Play in E1L2 (reached after E1L1 and the shop): gold lies ahead of the start, a rat further on.
public class PlayTests
{
    /// <summary>
    /// Finishes E1L1 by walking to its end, then leaves the shop with Escape and Yes, and waits in
    /// E1L2.
    /// </summary>
    const string ToSecondLevel = "wait 2\nkey Space\nwait 3\nclick New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\nhold W 3\nwait 8\nkey Mouse0\nwait 3\nkey Escape\nwait 1\nclick Yes\nwait 8\n";

    [Fact]
    public void WalkingOverGoldRaisesTheHudGold()
    {
        string text = HostRun.Run(ToSecondLevel + "show\nhold W 1\nshow\n", out _);
        // The last two pieces are the two shows: before and after walking over the gold.
        string[] shows = text.Split("[scene] ");

        Assert.Contains("[text] labelGold: 0", shows[^2]);
        Assert.Contains("[text] labelGold: 10", shows[^1]);
        Assert.Equal(10u, Level.TreasureCollected);
        Assert.DoesNotContain("Exception", text);
    }
}

/*
 * Starts the game's platform service against a fresh temporary data folder, then checks
 * achievements, leaderboard scores and stat-driven achievements. Every test calls LaunchServices
 * first. It resets the player loop, points persistent data at a new folder, and then initializes
 * paths, the profile and the service in that order. Launching finishes over several frames, so it
 * pumps frames until the service reports that it is running.
 */
using System;
using System.IO;
using System.Linq;
using Galaxy.Api;
using UnityEngine;
using Xunit;
using ZENVOTRO;

public class ServicesTests
{
    static void LaunchServices()
    {
        PlayerLoopRunner.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH",
            Path.Combine(Path.GetTempPath(), "wiz-services-" + Guid.NewGuid().ToString("N")));
        GamePaths.ValidateDirectories();
        ProfileManager.Initialize();
        GameService.Launch();
        // Five frames is the limit, and a launch that takes longer fails the assertion below.
        for (int i = 0; i < 5 && !GameService.Running; i++)
            PlayerLoopRunner.RunFrame();
        Assert.True(GameService.Running);
    }

    [Fact]
    public void AchievementReachesTheSavedProfileAndThePlatform()
    {
        LaunchServices();

        Achievements.Achieve("shop1");

        // Reading the profile from disk again shows that the achievement was stored, not only held
        // in memory.
        ProfileManager.Initialize(); // reads profile.dat again
        Assert.True(ProfileManager.Achievements.IsAchieved("shop1"));
        bool unlocked = false; uint time = 0;
        GalaxyInstance.Stats().GetAchievement("shop1", ref unlocked, ref time);
        Assert.True(unlocked);
    }

    [Fact]
    public void LeaderboardScoreComesBackFromFindLeaderboards()
    {
        LaunchServices();

        GameService.SubmitScore(1234, "episode1").Wait();
        // The best score of 1234 stays in place, so one entry with rank 1 is expected.
        GameService.SubmitScore(1000, "episode1").Wait(); // a lower score does not replace the best

        var entries = GameService.FindLeaderboards("episode1", HighscoreFilter.top).Result;
        var me = Assert.Single(entries);
        Assert.Equal(1234, me.Score);
        Assert.Equal(1, me.GlobalRank);
        Assert.True(me.IsMe);
    }

    [Fact]
    public void StatAchievementUnlocksWhenItsGoalIsReachedInStudioLevels()
    {
        LaunchServices();

        LiveData.SetGameType(GameType.customLevel);
        // The 100 broken objects counted in a custom level must leave the studio goal untouched.
        ProfileManager.IncreaseStat(StatisticType.brokenObjects, 100); // custom levels do not count
        Assert.False(ProfileManager.Achievements.IsAchieved("breaker"));

        LiveData.SetGameType(GameType.studioLevel);
        ProfileManager.IncreaseStat(StatisticType.brokenObjects, 99);
        Assert.False(ProfileManager.Achievements.IsAchieved("breaker"));
        // The 99 from the studio level leave the goal unmet, and this further call without a count
        // reaches it.
        ProfileManager.IncreaseStat(StatisticType.brokenObjects);
        Assert.True(ProfileManager.Achievements.IsAchieved("breaker"));
    }
}

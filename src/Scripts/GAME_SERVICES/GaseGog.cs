using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galaxy.Api;

namespace ZENVOTRO
{
    public class GaseGog : GasePlatform
    {
        public static void GetAppTicket(Action<string> callback) { callback?.Invoke(null); }

        public override void Shutdown() { }
        public override bool HasAppLicense() { return false; }
        public override bool IsLoggedIn() { return false; }
        public override string GetUserID(bool platformPrefix) { return ""; }
        public override string GetUserName() { return ""; }
        public override void SetRichPresence(string gamePart) { }
        public override void TriggerAchievement(string achievementID) { }
        public override void SetStat(string statID, int value) { }
        public override void StoreStats() { }
        public override void ResetStats(bool clearAchievements) { }
        public override Task SubmitHighscoreAsync(int score, string highscoreName) { return Task.CompletedTask; }
        public override Task SubmitHighscoreAsyncOverride(int score, string highscoreName) { return Task.CompletedTask; }
        public override Task<List<LeaderboardEntry>> FindLeaderboards(string highscoreName, HighscoreFilter filter) { return Task.FromResult(new List<LeaderboardEntry>()); }
    }
}

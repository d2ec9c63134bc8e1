/*
 * Abstract base each game-service platform derives from. It holds the avatar and display name the
 * platform fills in and the two initialization callbacks. It also declares the operations for
 * identity, presence, stats, achievements and leaderboards, which the rest of the game calls
 * without knowing the platform.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace ZENVOTRO
{
    public abstract class GasePlatform : MonoBehaviour
    {
        public Texture2D AvatarTexture { get; protected set; }
        public string DisplayName { get; protected set; } = "";

        protected UnityAction onInitialized;
        protected UnityAction onInitializationFailed;

        /// <summary>
        /// Replaces both callbacks at once; a subclass invokes one of them when its initialization
        /// finishes, so they must be set before that.
        /// </summary>
        public void SetInitCallbacks(UnityAction onOk, UnityAction onFail)
        {
            onInitialized = onOk;
            onInitializationFailed = onFail;
        }

        public abstract void Shutdown();
        public abstract bool HasAppLicense();
        public abstract bool IsLoggedIn();
        public abstract string GetUserID(bool platformPrefix);
        public abstract string GetUserName();
        public abstract void SetRichPresence(string gamePart);
        public abstract void TriggerAchievement(string achievementID);
        public abstract void SetStat(string statID, int value);
        public abstract void StoreStats();
        public abstract void ResetStats(bool clearAchievements);
        public abstract Task SubmitHighscoreAsync(int score, string highscoreName);
        public abstract Task SubmitHighscoreAsyncOverride(int score, string highscoreName);
        public abstract Task<List<LeaderboardEntry>> FindLeaderboards(string highscoreName, HighscoreFilter filter);
    }
}

/*
 * Connects the game to GOG Galaxy through the Galaxy SDK and implements the platform interface on
 * top of it. Start initializes the SDK and requests sign-in. The sign-in result sets the static
 * signedIn flag, loads the avatar and reports success or failure through the callbacks held by
 * GasePlatform. Most queries check signedIn first and return null, empty or false when it is not
 * set. SDK calls that report through callbacks are bridged to Tasks with TaskCompletionSource, so
 * the leaderboard methods can be awaited.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galaxy.Api;
using UnityEngine;

namespace ZENVOTRO
{
    public class GaseGog : GasePlatform
    {
        // GOG Developer Portal values of the game (placeholders)
        private const string clientId = "GOG_CLIENT_ID";
        private const string clientSecret = "GOG_CLIENT_SECRET";
        private const ulong productId = 0;

        /// <summary>
        /// Static, so the static GetAppTicket and FindLeaderboard can see it, and shared by every
        /// instance.
        /// </summary>
        private static bool signedIn;

        void Start()
        {
            DisplayName = "GOG";
            try
            {
                // Init failure arrives as the error the SDK throws; sign-in is not attempted after
                // it.
                GalaxyInstance.Init(new InitParams(clientId, clientSecret));
            }
            catch (GalaxyInstance.Error e)
            {
                GameService.ShowPlaformLog("Galaxy init failed: " + e.Message);
                onInitializationFailed?.Invoke();
                return;
            }
            GalaxyInstance.User().SignInGalaxy(false, OnSignedIn);
        }

        void OnSignedIn(bool success)
        {
            signedIn = success;
            if (!success)
            {
                GameService.ShowPlaformLog("Galaxy sign-in failed");
                onInitializationFailed?.Invoke();
                return;
            }
            AvatarTexture = LoadAvatar();
            onInitialized?.Invoke();
        }

        void Update()
        {
            if (signedIn)
                GalaxyInstance.ProcessData();
        }

        void OnDestroy()
        {
            Shutdown();
        }

        public override void Shutdown()
        {
            // Cleared before the SDK shuts down so methods that check it stop issuing SDK calls.
            signedIn = false;
            GalaxyInstance.Shutdown();
        }

        // mod.io's GOG login: the encrypted app ticket, Base64 (null when GOG is not available)
        public static void GetAppTicket(Action<string> callback)
        {
            // The callback gets null right away rather than waiting on an SDK request.
            if (!signedIn)
            {
                callback?.Invoke(null);
                return;
            }
            GalaxyInstance.User().RequestEncryptedAppTicket(null, 0, success =>
            {
                if (!success)
                {
                    callback?.Invoke(null);
                    return;
                }
                // The ticket is copied into a fixed 1024-byte buffer; size comes back as the
                // number of bytes written, and only that many are Base64 encoded.
                byte[] buffer = new byte[1024];
                uint size = 0;
                GalaxyInstance.User().GetEncryptedAppTicket(buffer, (uint)buffer.Length, ref size);
                callback?.Invoke(Convert.ToBase64String(buffer, 0, (int)size));
            });
        }

        public override bool HasAppLicense() { return signedIn && GalaxyInstance.Apps().IsDlcInstalled(productId); }
        public override bool IsLoggedIn() { return signedIn && GalaxyInstance.User().SignedIn(); }

        public override string GetUserID(bool platformPrefix)
        {
            if (!IsLoggedIn()) return "";
            string id = GalaxyInstance.User().GetGalaxyID().ToString();
            return platformPrefix ? "GOG_" + id : id;
        }

        public override string GetUserName() { return IsLoggedIn() ? GalaxyInstance.Friends().GetPersonaName() : ""; }
        public override void SetRichPresence(string gamePart) { GalaxyInstance.Friends().SetRichPresence("status", gamePart); }
        public override void SetStat(string statID, int value) { GalaxyInstance.Stats().SetStatInt(statID, value); }
        public override void StoreStats() { GalaxyInstance.Stats().StoreStatsAndAchievements(); }

        public override void TriggerAchievement(string achievementID)
        {
            GalaxyInstance.Stats().SetAchievement(achievementID);
            StoreStats();
        }

        public override void ResetStats(bool clearAchievements)
        {
            if (clearAchievements)
            {
                GalaxyInstance.Stats().ResetStatsAndAchievements();
                return;
            }
            // Without clearing achievements, every StatisticType value below last is set to 0 by
            // its name, then stats are stored once at the end.
            for (StatisticType type = 0; type < StatisticType.last; type++)
                SetStat(type.ToString(), 0);
            StoreStats();
        }

        public override Task SubmitHighscoreAsync(int score, string highscoreName) { return SubmitScore(score, highscoreName, false); }
        public override Task SubmitHighscoreAsyncOverride(int score, string highscoreName) { return SubmitScore(score, highscoreName, true); }

        private async Task SubmitScore(int score, string highscoreName, bool forceUpdate)
        {
            // The board is found or created first, so a score for a new board creates it with the
            // sort order chosen in FindLeaderboard.
            if (!IsLoggedIn() || !await FindLeaderboard(highscoreName)) return;
            var done = new TaskCompletionSource<bool>();
            // forceUpdate is what separates SubmitHighscoreAsyncOverride from
            // SubmitHighscoreAsync; the task finishes when the SDK reports back.
            GalaxyInstance.Stats().SetLeaderboardScore(highscoreName, score, forceUpdate, done.SetResult);
            await done.Task;
        }

        public override async Task<List<LeaderboardEntry>> FindLeaderboards(string highscoreName, HighscoreFilter filter)
        {
            var entries = new List<LeaderboardEntry>();
            if (!IsLoggedIn() || !await FindLeaderboard(highscoreName)) return entries;

            var done = new TaskCompletionSource<uint>();
            // A failed request resolves with 0 entries, so the loop below adds nothing.
            Action<bool, uint> listener = (success, count) => done.SetResult(success ? count : 0);
            GalaxyID me = GalaxyInstance.User().GetGalaxyID();
            uint range = (uint)GameService.HighscoresRangePerPage;
            // top, topShort and none read from rank index 0 to count - 1, so a range of 10
            // requests indices 0 to 9. Every other filter asks for range / 2 entries on each side
            // of the user, e.g. 5 and 5 for a range of 10.
            if (filter == HighscoreFilter.top || filter == HighscoreFilter.topShort || filter == HighscoreFilter.none)
                GalaxyInstance.Stats().RequestLeaderboardEntriesGlobal(highscoreName, 0, (filter == HighscoreFilter.topShort ? (uint)GameService.HighscoresTopShortAmount : range) - 1, listener);
            else
                GalaxyInstance.Stats().RequestLeaderboardEntriesAroundUser(highscoreName, range / 2, range / 2, me, listener);

            uint entryCount = await done.Task;
            for (uint i = 0; i < entryCount; i++)
            {
                uint rank = 0;
                int score = 0;
                GalaxyID user = null;
                GalaxyInstance.Stats().GetRequestedLeaderboardEntry(i, ref rank, ref score, ref user);
                entries.Add(new LeaderboardEntry { GlobalRank = (int)rank, User = GalaxyInstance.Friends().GetFriendPersonaName(user), Score = score, IsMe = user.Equals(me) });
            }
            return entries;
        }

        // speed-run boards hold times: lower is better
        private static Task<bool> FindLeaderboard(string highscoreName)
        {
            var done = new TaskCompletionSource<bool>();
            LeaderboardSortMethod sortMethod = highscoreName.StartsWith("sr-") ? LeaderboardSortMethod.LEADERBOARD_SORT_METHOD_ASCENDING : LeaderboardSortMethod.LEADERBOARD_SORT_METHOD_DESCENDING;
            GalaxyInstance.Stats().FindOrCreateLeaderboard(highscoreName, highscoreName, sortMethod, LeaderboardDisplayType.LEADERBOARD_DISPLAY_TYPE_NUMBER, done.SetResult);
            return done.Task;
        }

        private static Texture2D LoadAvatar()
        {
            const int size = 64;
            // 64 x 64 pixels at 4 bytes each is 16384 bytes, the raw size LoadRawTextureData
            // expects for this RGBA32 texture.
            byte[] rgba = new byte[size * size * 4];
            GalaxyInstance.Friends().GetFriendAvatarImageRGBA(GalaxyInstance.User().GetGalaxyID(), AvatarType.AVATAR_TYPE_MEDIUM, rgba, (uint)rgba.Length);
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.LoadRawTextureData(rgba);
            texture.Apply();
            return texture;
        }
    }
}

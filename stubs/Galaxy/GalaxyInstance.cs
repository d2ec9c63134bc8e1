// Stand-in for GOG Galaxy SDK (Galaxy.Api): one local user signed in; stats, achievements and leaderboards kept in persistentDataPath/galaxy.json; no network; listeners are plain callbacks invoked at once; licence questions answer false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Galaxy.Api
{
    public class InitParams
    {
        public readonly string clientID, clientSecret;
        public InitParams(string clientID, string clientSecret) { this.clientID = clientID; this.clientSecret = clientSecret; }
    }

    public class GalaxyID
    {
        readonly ulong value;
        public GalaxyID(ulong value) { this.value = value; }
        public ulong ToUint64() => value;
        public override bool Equals(object obj) => obj is GalaxyID other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    public enum LeaderboardSortMethod { LEADERBOARD_SORT_METHOD_NONE, LEADERBOARD_SORT_METHOD_ASCENDING, LEADERBOARD_SORT_METHOD_DESCENDING }
    public enum LeaderboardDisplayType { LEADERBOARD_DISPLAY_TYPE_NONE, LEADERBOARD_DISPLAY_TYPE_NUMBER, LEADERBOARD_DISPLAY_TYPE_TIME_SECONDS, LEADERBOARD_DISPLAY_TYPE_TIME_MILLISECONDS }
    public enum AvatarType { AVATAR_TYPE_NONE = 0, AVATAR_TYPE_SMALL = 1, AVATAR_TYPE_MEDIUM = 2, AVATAR_TYPE_LARGE = 4 }

    public static class GalaxyInstance
    {
        public class Error : Exception { public Error(string message) : base(message) { } }

        static IUser user;
        static IFriends friends;
        static IStats stats;
        static IApps apps;

        public static void Init(InitParams initParams)
        {
            if (string.IsNullOrEmpty(initParams?.clientID) || string.IsNullOrEmpty(initParams.clientSecret)) throw new Error("Invalid client credentials");
            var store = GalaxyStore.Load();
            user = new IUser();
            friends = new IFriends(user);
            stats = new IStats(store, user);
            apps = new IApps();
        }

        /// <summary>
        /// Here this only checks that Init ran, while the real ProcessData dispatches pending SDK
        /// callbacks to their listeners.
        /// </summary>
        public static void ProcessData() => Ready(user);
        public static void Shutdown() { user = null; friends = null; stats = null; apps = null; }

        public static IUser User() => Ready(user);
        public static IFriends Friends() => Ready(friends);
        public static IStats Stats() => Ready(stats);
        public static IApps Apps() => Ready(apps);

        static T Ready<T>(T api) => api ?? throw new Error("Galaxy Peer not initialized");
    }

    // What the Galaxy back-end would keep for the local user.
    class GalaxyStore
    {
        public class Board { public LeaderboardSortMethod sortMethod; public Dictionary<ulong, int> scores = new Dictionary<ulong, int>(); }

        public Dictionary<string, int> stats = new Dictionary<string, int>();
        public Dictionary<string, uint> achievements = new Dictionary<string, uint>(); // name -> unlock time
        public Dictionary<string, Board> leaderboards = new Dictionary<string, Board>();

        static string FilePath => Path.Combine(Application.persistentDataPath, "galaxy.json");
        public static GalaxyStore Load() => File.Exists(FilePath) ? JsonConvert.DeserializeObject<GalaxyStore>(File.ReadAllText(FilePath)) ?? new GalaxyStore() : new GalaxyStore();
        public void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    public class IUser
    {
        readonly GalaxyID localUser = new GalaxyID(46000000000000001UL);
        bool signedIn;
        byte[] ticket;

        /// <summary>
        /// This stub ignores requireOnline and always signs in at once, unlike the real SDK, where
        /// sign-in is asynchronous and can fail.
        /// </summary>
        public void SignInGalaxy(bool requireOnline = false, Action<bool> listener = null) { signedIn = true; listener?.Invoke(true); }
        public bool SignedIn() => signedIn;
        public GalaxyID GetGalaxyID() => signedIn ? localUser : new GalaxyID(0);

        public void RequestEncryptedAppTicket(byte[] data, uint dataSize, Action<bool> listener)
        {
            // The ticket here is readable text built locally, while the real SDK gets an encrypted
            // ticket from the Galaxy back end.
            if (signedIn) ticket = Encoding.UTF8.GetBytes("galaxy-stand-in:" + localUser + ":" + Convert.ToBase64String(data ?? new byte[0], 0, (int)dataSize));
            listener?.Invoke(signedIn);
        }

        public void GetEncryptedAppTicket(byte[] encryptedAppTicket, uint maxEncryptedAppTicketSize, ref uint currentEncryptedAppTicketSize)
        {
            if (ticket == null || ticket.Length > maxEncryptedAppTicketSize) throw new GalaxyInstance.Error("No encrypted app ticket or buffer too small");
            Array.Copy(ticket, encryptedAppTicket, ticket.Length);
            currentEncryptedAppTicketSize = (uint)ticket.Length;
        }
    }

    public class IFriends
    {
        readonly IUser user;
        readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();
        internal IFriends(IUser user) { this.user = user; }

        /// <summary>
        /// Returns the operating system user name, where the real call gives the user's Galaxy
        /// persona name.
        /// </summary>
        public string GetPersonaName() => Environment.UserName;
        public string GetFriendPersonaName(GalaxyID userID) => Equals(userID, user.GetGalaxyID()) ? GetPersonaName() : "";
        public void SetRichPresence(string key, string value) => richPresence[key] = value;

        // A plain square in a colour taken from the user id.
        public void GetFriendAvatarImageRGBA(GalaxyID userID, AvatarType avatarType, byte[] buffer, uint bufferLength)
        {
            var id = userID.ToUint64();
            for (int i = 0; i + 3 < bufferLength; i += 4)
            {
                buffer[i] = (byte)(id * 53); buffer[i + 1] = (byte)(id * 97); buffer[i + 2] = (byte)(id * 193); buffer[i + 3] = 255;
            }
        }
    }

    public class IStats
    {
        readonly GalaxyStore store;
        readonly IUser user;
        readonly List<(uint rank, int score, ulong user)> requested = new List<(uint, int, ulong)>();
        internal IStats(GalaxyStore store, IUser user) { this.store = store; this.user = user; }

        public int GetStatInt(string name) => store.stats.TryGetValue(name, out var v) ? v : 0;
        public void SetStatInt(string name, int value) => store.stats[name] = value;

        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            unlocked = store.achievements.TryGetValue(name, out unlockTime);
        }
        public void SetAchievement(string name)
        {
            if (!store.achievements.ContainsKey(name)) store.achievements[name] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public void StoreStatsAndAchievements(Action<bool> listener = null) { store.Save(); listener?.Invoke(true); }
        public void ResetStatsAndAchievements(Action<bool> listener = null) { store.stats.Clear(); store.achievements.Clear(); store.Save(); listener?.Invoke(true); }

        public void FindOrCreateLeaderboard(string name, string displayName, LeaderboardSortMethod sortMethod, LeaderboardDisplayType displayType, Action<bool> listener)
        {
            if (!store.leaderboards.ContainsKey(name)) { store.leaderboards[name] = new GalaxyStore.Board { sortMethod = sortMethod }; store.Save(); }
            listener?.Invoke(true);
        }

        // Without forceUpdate only a better score replaces the user's entry (failure "no improvement").
        public void SetLeaderboardScore(string name, int score, bool forceUpdate, Action<bool> listener)
        {
            var me = user.GetGalaxyID().ToUint64();
            bool ok = store.leaderboards.TryGetValue(name, out var board) && me != 0;
            if (ok && !forceUpdate && board.scores.TryGetValue(me, out var old))
                ok = board.sortMethod == LeaderboardSortMethod.LEADERBOARD_SORT_METHOD_ASCENDING ? score < old : score > old;
            if (ok) { board.scores[me] = score; store.Save(); }
            listener?.Invoke(ok);
        }

        // rangeStart and rangeEnd are 0-based entry indexes, both included; the listener gets the entry count.
        public void RequestLeaderboardEntriesGlobal(string name, uint rangeStart, uint rangeEnd, Action<bool, uint> listener)
        {
            var ranked = Ranked(name);
            Request(ranked, (int)rangeStart, (int)rangeEnd, listener, ranked != null);
        }

        public void RequestLeaderboardEntriesAroundUser(string name, uint countBefore, uint countAfter, GalaxyID userID, Action<bool, uint> listener)
        {
            var ranked = Ranked(name);
            int at = ranked == null ? -1 : ranked.FindIndex(e => e.user == userID.ToUint64());
            Request(ranked, at - (int)countBefore, at + (int)countAfter, listener, at >= 0);
        }

        public void GetRequestedLeaderboardEntry(uint index, ref uint rank, ref int score, ref GalaxyID userID)
        {
            if (index >= requested.Count) throw new GalaxyInstance.Error("Leaderboard entry index out of range");
            (rank, score, userID) = (requested[(int)index].rank, requested[(int)index].score, new GalaxyID(requested[(int)index].user));
        }

        List<(uint rank, int score, ulong user)> Ranked(string name)
        {
            if (!store.leaderboards.TryGetValue(name, out var board)) return null;
            var sorted = board.sortMethod == LeaderboardSortMethod.LEADERBOARD_SORT_METHOD_ASCENDING ? board.scores.OrderBy(s => s.Value) : board.scores.OrderByDescending(s => s.Value);
            return sorted.Select((s, i) => ((uint)i + 1, s.Value, s.Key)).ToList();
        }

        void Request(List<(uint rank, int score, ulong user)> ranked, int first, int last, Action<bool, uint> listener, bool ok)
        {
            requested.Clear();
            if (ok) for (int i = Math.Max(0, first); i <= last && i < ranked.Count; i++) requested.Add(ranked[i]);
            listener?.Invoke(ok, (uint)requested.Count);
        }
    }

    public class IApps
    {
        public bool IsDlcInstalled(ulong productID) => false;
    }
}

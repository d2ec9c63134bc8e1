/*
 * Runs a single persistent game object that wraps one platform service component and exposes it
 * through static methods. Launch instantiates a prefab from Resources. Awake records the instance
 * and marks it initializing, and Start adds the platform component as a child and registers its
 * init callbacks. The platform then reports success, which sets the state to running and fires the
 * onInitialize listeners, or failure, which sets it to stopped. Most static calls return a neutral
 * default until the state is running, while score submission and leaderboard lookup only need the
 * platform to exist.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace ZENVOTRO
{
    public class GameService : MonoBehaviour
    {
        private static GameService Instance;

        //highscore names
        public static string SpeedRunHighscoreName(int episodeId, int levelId) {
            return "sr-" + (episodeId + 1).ToString() + (levelId + 1).ToString("D2");
        }



        /// <summary>
        /// These accessors read the inspector values of the live instance, so Launch must have
        /// created it first.
        /// </summary>
        public static int HighscoresTopShortAmount { get {
                return Instance.highscoresTopShortAmount;
            }
        }
        public static int HighscoresRangePerPage { get {
                return Instance.highscoresRangePerPage;
            }
        }
        // static accessors
        public static bool Running {
            // Null-safe, unlike the other accessors: false before Launch, after the object is
            // destroyed, and in any state but running.
            get {
                return Instance != null && Instance.state == GameServiceState.running;
            }
        }
        public static Texture2D AvatarTexture {
            get {
                // Goes straight to the platform component, so both the instance and its platform
                // must exist.
                return Instance.platform.AvatarTexture;
            }
        }

        [SerializeField]
        private int highscoresTopShortAmount = 10;
        [SerializeField]
        private int highscoresRangePerPage = 100;

        public AchievementsBank achievementsBank;

        private GasePlatform platform;
        /// <summary>
        /// Moves from initializing (set in Awake) to running or stopped through the platform
        /// callbacks. Shutdown also sets stopped, after which every state-gated call returns its
        /// default.
        /// </summary>
        private GameServiceState state;

        /// <summary>
        /// Set by Initialize and compared in IsPlatform.
        /// </summary>
        ServiceType serviceType;


        private enum GameServiceState
        {
            uninitialized,
            initializing,
            running,
            stopped
        }

        public enum ServiceType
        {
            None,
            Steam,
            GOG,
            Epic
        }


        // lifecycle management
        public static void Launch()
        {
            // Keeps one instance: repeated calls do nothing while one exists.
            if (Instance != null) return;
            GameObject gameServicePrefab = Resources.Load("[ Game Services ]") as GameObject;
            // When the prefab is active, Awake runs during Instantiate and already sets Instance
            // to the new component; this assignment takes the component found in the prefab's
            // hierarchy.
            Instance = Instantiate(gameServicePrefab).GetComponentInChildren<GameService>();
        }

        public static void Shutdown()
        {
            // Nothing to stop if Launch never ran or no platform component was added.
            if (Instance == null || Instance.platform == null)
                return;

            Instance.platform.Shutdown();
            Instance.state = GameServiceState.stopped;
        }

        bool IsGameServiceReady() {
            if (Instance == null)  {
                return false;
            }
            return (state == GameServiceState.running);
        }

        void Awake()
        {
            // Each Awake overwrites the static reference, so the last created instance wins.
            Instance = this; // singleton pattern   

            state = GameServiceState.initializing;
            // The object and the platform child parented under it survive scene loads.
            DontDestroyOnLoad(gameObject); // prevent destruction between scenes
        }

        void OnDestroy()
        {
            // Clearing the reference lets Running report false and allows Launch to create a fresh
            // instance.
            Instance = null;
        }

        void Start()
        {
            Initialize();
        }

        void Initialize()
        {
            //add platform-specific service            
            AddService(typeof(GaseGog), "GOG - Game Service");
            serviceType = ServiceType.GOG;
        }

        void AddService(System.Type type, string name)
        {
            GameObject childObject = new GameObject(name);
            // AddComponent creates the component from the given type, and the explicit cast to
            // GasePlatform throws if that type does not derive from it.
            Component component = childObject.AddComponent(type);
            platform = (GasePlatform)component;

            if (platform) // register service callbacks
            {
                // Registering here routes the platform's outcome to OnServiceInitialized or
                // OnServiceInitializationFailed, which drive the state field.
                platform.SetInitCallbacks(OnServiceInitialized, OnServiceInitializationFailed);
            }
            // Parenting under this object keeps the service alive with it across scenes and
            // destroys it along with it.
            childObject.transform.parent = transform;
        }


        /// <summary>
        /// Holds listeners added through RegisterOnInitCallback. A UnityEvent does not replay, so a
        /// listener added after initialization has finished is not called.
        /// </summary>
        private UnityEvent onInitialize = new UnityEvent();

        void OnServiceInitialized()
        {
            state = GameServiceState.running;
            onInitialize.Invoke();
        }

        void OnServiceInitializationFailed()
        {
            state = GameServiceState.stopped;
        }

        public static void ShowPlaformLog(string message, bool assert = false)
        {
            // Appends the platform's display name in parentheses when it has one. The instance and
            // its platform must exist for this line to run.
            string gameServiceMarker = (string.IsNullOrEmpty(Instance.platform.DisplayName) == true) ? "" : $" ({Instance.platform.DisplayName})";
            // With assert set, nothing is written.
            if (!assert)
                Debug.Log($"[Game Services{gameServiceMarker}] {message}");

        }

        public static AchievementsBank GetAchievementsBank()
        {
            // Returns null rather than failing when no instance exists.
            if(!Instance)
            {
                return null;
            }
            return Instance.achievementsBank;
        }
        // API Abstractions

        public static void RegisterOnInitCallback(UnityAction callback)
        {
            // Calls made before Launch are dropped, since there is no event to attach them to.
            if (Instance == null) return;

            Instance.onInitialize.AddListener(callback);

        }


        public static bool HasAppLicense()
        {
            // This and the wrappers below return false, an empty string or do nothing until the
            // instance exists and the platform has reported success. Callers may therefore use
            // them before initialization finishes without a null check of their own.
            if (Instance == null) return false;
            if (!Instance.IsGameServiceReady()) return false;

            return Instance.platform.HasAppLicense();
        }

        public static bool IsLoggedIn()
        {
            if (Instance == null) return false;
            if (!Instance.IsGameServiceReady()) return false;

            return Instance.platform.IsLoggedIn();
        }

        public static string GetUserID(bool platformPrefix)
        {
            if (Instance == null) return "";
            if (!Instance.IsGameServiceReady()) return "";

            // The flag is passed through to the platform unchanged.
            return Instance.platform.GetUserID(platformPrefix);
        }

        public static string GetUserName()
        {
            if (Instance == null) return "";
            if (!Instance.IsGameServiceReady()) return "";

            return Instance.platform.GetUserName();
        }

        public static void SetRichPresence(string gamePart)
        {
            if (Instance == null) return;
            if (!Instance.IsGameServiceReady()) return;

            Instance.platform.SetRichPresence(gamePart);
        }

        public static void TriggerAchievement(string achievementID)
        {
            if (Instance == null) return;
            if (!Instance.IsGameServiceReady()) return;

            Instance.platform.TriggerAchievement(achievementID);
        }

        public static void SetStat(string statID, int value)
        {
            if (Instance == null) return;
            if (!Instance.IsGameServiceReady()) return;

            Instance.platform.SetStat(statID, value);
        }

        public static void StoreStats()
        {
            if (Instance == null) return;
            if (!Instance.IsGameServiceReady()) return;

            Instance.platform.StoreStats();
        }

        public static void ResetStats(bool clearAchievements)
        {
            if (Instance == null) return;
            if (!Instance.IsGameServiceReady()) return;

            Instance.platform.ResetStats(clearAchievements);
        }

        public static async Task SubmitScore(int score, string highscoreName)
        {
            // A zero score is never submitted. Unlike the wrappers above, this checks only that a
            // platform exists, not that it is running.
            if (score == 0) {
                return;
            }
            if (Instance == null || Instance.platform == null) return;
            Task task = Instance.platform.SubmitHighscoreAsync(score, highscoreName);

            // Awaiting rethrows if the platform task faults or is cancelled, so the log line is
            // reached only after the submission task completes.
            await task;
            Debug.Log("Score submited with " + task.Status);
        }

        public static async Task SubmitScoreOverride(int score, string highscoreName)
        {
            if (score == 0) {
                return;
            }
            if (Instance == null || Instance.platform == null) return;
            // Same flow as SubmitScore, but through the platform's override submission method.
            Task task = Instance.platform.SubmitHighscoreAsyncOverride(score, highscoreName);

            await task;
            Debug.Log("Score submited with " + task.Status);
        }

        public static async Task<List<LeaderboardEntry>> FindLeaderboards(string highscoreName, HighscoreFilter filter)
        {
            // Returns null, not an empty list, when there is no platform. Like score submission,
            // it skips the running check.
            if (Instance == null || Instance.platform == null) return null;
            return await Instance.platform.FindLeaderboards(highscoreName, filter);
        }

        public static bool IsPlatform(ServiceType type, bool checkIfRunning)
        {
            if (Instance == null) { return false; }
            if (!Instance.IsGameServiceReady()) return false;
            if (Instance.state != GameServiceState.running) return false;

            // True only when the service is running, the user is logged in and the service type
            // set in Initialize matches the one asked for.
            return IsLoggedIn() && Instance.serviceType == type;
        }

    }
}

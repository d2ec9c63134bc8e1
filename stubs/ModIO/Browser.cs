// Stand-in for mod.io browser UI (ModIOBrowser): a plain local replacement that only keeps the browser's open/auth state.
using System;
using ModIO;
using UnityEngine;

namespace ModIOBrowser
{
    public delegate void RetrieveAuthenticationCodeDelegate(Action<string> onCodeRetrieved);

    public class Browser : MonoBehaviour
    {
        static Action s_OnClose;

        public static bool IsOpen { get; private set; }
        public static RetrieveAuthenticationCodeDelegate GogAuthenticationCode { get; private set; }
        public static string GogAuthenticationEmail { get; private set; }

        /// <summary>
        /// Only the state and the callback are recorded, and no browser UI appears; Close is the
        /// only way onClose runs.
        /// </summary>
        public static void Open(Action onClose)
        {
            IsOpen = true;
            s_OnClose = onClose;
        }

        public static void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            var onClose = s_OnClose;
            s_OnClose = null;
            onClose?.Invoke();
        }

        public static void SetupGOGAuthenticationOption(RetrieveAuthenticationCodeDelegate getGogAuthCode, string userEmail)
        {
            GogAuthenticationCode = getGogAuthCode;
            GogAuthenticationEmail = userEmail;
        }
    }
}

namespace ModIOBrowser.Implementation
{
    public class Authentication : MonoBehaviour
    {
        static Authentication s_Instance;

        public static Authentication Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = new GameObject("mod.io Authentication").AddComponent<Authentication>();
                return s_Instance;
            }
        }

        // The one local user is signed in once mod.io is initialized.
        public bool IsAuthenticated => ModIOUnity.IsInitialized();

        void Awake()
        {
            if (s_Instance == null) s_Instance = this;
        }
    }

    public class AuthenticationPanels : MonoBehaviour
    {
        static AuthenticationPanels s_Instance;

        public static AuthenticationPanels Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = new GameObject("mod.io AuthenticationPanels").AddComponent<AuthenticationPanels>();
                return s_Instance;
            }
        }

        public bool IsOpen { get; private set; }

        public void Open() => IsOpen = true;

        public void Close() => IsOpen = false;

        void Awake()
        {
            if (s_Instance == null) s_Instance = this;
        }
    }
}

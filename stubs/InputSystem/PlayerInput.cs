// Stand-in for UnityEngine.InputSystem (Input System package): PlayerInput, the component that owns and enables a player's actions.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum PlayerNotifications { SendMessages, BroadcastMessages, InvokeUnityEvents, InvokeCSharpEvents }

    public class PlayerInput : MonoBehaviour
    {
        static readonly List<PlayerInput> s_All = new List<PlayerInput>();

        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultControlScheme;
        [SerializeField] string m_DefaultActionMap;
        /// <summary>
        /// Only stored: whatever it is set to, no messages or events are sent for actions here.
        /// </summary>
        [SerializeField] PlayerNotifications m_NotificationBehavior = PlayerNotifications.InvokeUnityEvents;
        InputActionMap m_CurrentActionMap;
        bool m_InputActive;

        // Every enabled PlayerInput, oldest first.
        public static IReadOnlyList<PlayerInput> all => s_All.AsReadOnly();

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (m_Actions == value) return;
                bool active = m_InputActive;
                DeactivateInput();
                m_Actions = value;
                m_CurrentActionMap = null;
                if (active) ActivateInput();
            }
        }

        public string currentControlScheme { get; private set; } = "Default";
        public string defaultControlScheme { get => m_DefaultControlScheme; set => m_DefaultControlScheme = value; }
        public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }
        public PlayerNotifications notificationBehavior { get => m_NotificationBehavior; set => m_NotificationBehavior = value; }
        public bool inputIsActive => m_InputActive && m_CurrentActionMap != null && m_CurrentActionMap.enabled;
        /// <summary>
        /// This is the player's position among enabled players, so it shifts down when an earlier
        /// player is disabled; the Input System keeps each player's index while that player stays
        /// enabled.
        /// </summary>
        public int playerIndex => s_All.IndexOf(this);

        public event Action<PlayerInput> onControlsChanged;

        public InputActionMap currentActionMap
        {
            get => m_CurrentActionMap;
            set
            {
                if (m_CurrentActionMap == value) return;
                m_CurrentActionMap?.Disable();
                m_CurrentActionMap = value;
                if (m_InputActive) m_CurrentActionMap?.Enable();
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            currentActionMap = m_Actions?.FindActionMap(mapNameOrId, true);
        }

        public void ActivateInput()
        {
            m_InputActive = true;
            if (m_CurrentActionMap == null && m_Actions != null)
                m_CurrentActionMap = !string.IsNullOrEmpty(m_DefaultActionMap)
                    ? m_Actions.FindActionMap(m_DefaultActionMap)
                    : (m_Actions.actionMaps.Count > 0 ? m_Actions.actionMaps[0] : null);
            m_CurrentActionMap?.Enable();
        }

        public void DeactivateInput()
        {
            m_InputActive = false;
            m_CurrentActionMap?.Disable();
        }

        /// <summary>
        /// The devices are ignored and the answer is always true, whereas the Input System pairs
        /// the given devices with the player and can fail.
        /// </summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (currentControlScheme == controlScheme) return true;
            currentControlScheme = controlScheme;
            onControlsChanged?.Invoke(this);
            return true;
        }

        public static PlayerInput GetPlayerByIndex(int playerIndex) =>
            playerIndex >= 0 && playerIndex < s_All.Count ? s_All[playerIndex] : null;

        void OnEnable()
        {
            // Like Unity: a second player using the same asset gets its own copy of it.
            if (m_Actions != null && s_All.Exists(p => p != this && p.m_Actions == m_Actions))
            {
                m_Actions = m_Actions.Copy();
                if (m_CurrentActionMap != null) m_CurrentActionMap = m_Actions.FindActionMap(m_CurrentActionMap.name);
            }
            if (!s_All.Contains(this)) s_All.Add(this);
            if (!string.IsNullOrEmpty(m_DefaultControlScheme)) currentControlScheme = m_DefaultControlScheme;
            ActivateInput();
        }

        void OnDisable()
        {
            s_All.Remove(this);
            DeactivateInput();
        }
    }
}

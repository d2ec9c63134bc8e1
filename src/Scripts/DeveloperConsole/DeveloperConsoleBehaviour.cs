/*
 * Unity component that owns the console UI and one shared instance. Toggle shows the canvas,
 * freezes time and focuses the input, and hiding restores the earlier time scale. ProcessCommand
 * echoes the line, runs it through a lazily built DeveloperConsole, logs an error when nothing
 * handles it, and clears the input. The static Log appends colored rich-text lines and is what the
 * command classes call.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DeveloperConsole 
{
    public class DeveloperConsoleBehaviour : MonoBehaviour 
    {
        [SerializeField] private string prefix = string.Empty;
        [SerializeField] private ConsoleCommand[] commands = new ConsoleCommand[0];

        [Header("UI")]
        [SerializeField] private GameObject uiCanvas;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private TextMeshProUGUI textLog;
        private float pausedTimeScale;

        /// <summary>
        /// Set in Awake; Visible and Log read it, so they need a console object to have awoken
        /// first.
        /// </summary>
        private static DeveloperConsoleBehaviour instance;
        public static bool Visible => instance.uiCanvas.activeSelf;

        /// <summary>
        /// Each submitted line is appended here.
        /// </summary>
        List<string> pastCommands = new List<string>();

        private DeveloperConsole developerConsole;
        /// <summary>
        /// Built on first use from the serialized prefix and commands; later changes to those
        /// fields are not picked up.
        /// </summary>
        private DeveloperConsole DeveloperConsole 
        {
            get 
            {
                if (developerConsole != null) { return developerConsole; }
                return developerConsole = new DeveloperConsole(prefix, commands);
            }
        }

        private void Awake() 
        {
            // A second copy destroys itself, so the first one survives scene loads and stays the
            // instance.
            if ( instance != null && instance != this )
            {
                Destroy( gameObject );
                return;
            }
            instance = this;
            DontDestroyOnLoad( gameObject );
        }

        private int nextCommand = 0;
        private void Update() 
        {
            // Disables the component on its first frame, so Update is not called again.
            this.enabled = false;
        }

        public void Toggle()
        {
            if (uiCanvas.activeSelf)
            {
                // Restores the scale saved when the console opened, e.g. 1 becomes 0 while open
                // and 1 again after closing.
                Time.timeScale = pausedTimeScale;
                uiCanvas.SetActive(false);
            }
            else
            {
                pausedTimeScale = Time.timeScale;
                Time.timeScale = 0.0f;
                uiCanvas.SetActive(true);
                inputField.ActivateInputField();
            }
        }

        public void ProcessCommand(string inputValue) 
        {
            Log(LogType.normal, inputValue);
            if (!DeveloperConsole.ProcessCommand(inputValue)) 
            {
                Log(LogType.error, "Invalid command - " + inputValue);
            }

            // Stores the input field text, which can differ from inputValue, then resets
            // nextCommand to 0.
            pastCommands.Add( inputField.text );
            nextCommand = 0;
            inputField.text = string.Empty;
        }

        public enum LogType { normal, warning, error, success, }

        public static void Log(LogType logType, string text) 
        {
            // Each entry goes on a new line wrapped in its color tag, and the log text grows with
            // every call.
            instance.textLog.text += "\n" + GetColorTag(logType) + text + "</color>";
        }

        private static string GetColorTag(LogType type) 
        {
            switch (type) 
            {
                case LogType.normal: return "<color=white>";
                case LogType.warning: return "<color=orange>";
                case LogType.error: return "<color=red>";
                case LogType.success: return "<color=yellow>";
                // Any value outside the enum falls back to white.
                default: return "<color=white>";
            }
        }
    }
}

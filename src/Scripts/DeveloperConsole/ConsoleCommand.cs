/*
 * Base asset for developer console commands: a serialized command word plus an abstract Process
 * handler.
 */
using UnityEngine;

namespace DeveloperConsole
{
    public abstract class ConsoleCommand : ScriptableObject, IConsoleCommand
    {
        [SerializeField] private string commandWord = string.Empty;

        public string CommandWord => commandWord;

        public abstract bool Process(string[] args);
    }
}

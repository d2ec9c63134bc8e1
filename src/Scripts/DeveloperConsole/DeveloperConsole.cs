/*
 * Dispatcher that parses a console line and hands it to the registered commands. The string
 * overload checks and strips the prefix, splits on spaces into a command word and arguments, and
 * calls the word-and-args overload. That overload tries each command whose word matches, ignoring
 * case, until one reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeveloperConsole 
{
    public class DeveloperConsole 
    {
        private readonly string prefix;
        private readonly IEnumerable<IConsoleCommand> commands;

        public DeveloperConsole(string prefix, IEnumerable<IConsoleCommand> commands) 
        {
            this.prefix = prefix;
            this.commands = commands;
        }

        /// <summary>
        /// Returns false when no command has the word or every matching command's Process returned
        /// false.
        /// </summary>
        public bool ProcessCommand(string commandInput, string[] args) 
        {
            foreach (var command in commands) 
            {
                // A command returning false lets later commands with the same word try, so several
                // assets can share one word.
                if (commandInput.Equals(command.CommandWord, System.StringComparison.OrdinalIgnoreCase) 
                    && command.Process(args)) 
                {
                    return true;
                }
            }

            return false;
        }

        public bool ProcessCommand(string inputValue) 
        {
            // Lines without the prefix are rejected before any parsing.
            if (!inputValue.StartsWith(prefix)) 
            {
                return false;
            }

            inputValue = inputValue.Remove(0, prefix.Length);

            // With a prefix of "/", "/give key all" yields word "give" and args ["key", "all"];
            // consecutive spaces produce empty entries in args.
            string[] inputSplit = inputValue.Split(' ');
            string commandInput = inputSplit[0];
            string[] args = inputSplit.Skip(1).ToArray();

            return ProcessCommand(commandInput, args);
        }
    }
}

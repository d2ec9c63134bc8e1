/*
 * Echoes its arguments, joined by single spaces, to the Unity log and always succeeds.
 */
using System;
using UnityEngine;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New Log Command", menuName = "Utilities/Developer Console/Log Command")]
    public class DC_Log : ConsoleCommand
    {
        public override bool Process(string[] args)
        {
            Debug.Log(String.Join(" ", args));
            return true;
        }
    }
}

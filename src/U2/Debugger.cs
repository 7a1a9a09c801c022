using UnityEngine;

namespace U2
{
    /// <summary>
    /// The game's log helpers over the engine's log; LogFormatColor wraps the text in a colour tag.
    /// </summary>
    public static class Debugger
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }

        public static void LogFormatColor(string color, string format, params object[] args)
        {
            Debug.Log(string.Format("<color={0}>{1}</color>", color, string.Format(format, args)));
        }
    }
}

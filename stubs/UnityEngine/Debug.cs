// Stand-in for Unity's Debug: the log goes to the console; lines are not drawn.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where the log goes: standard error, so that the start's own output stays readable.</summary>
        public static System.IO.TextWriter output = Console.Error;

        public static void Log(object message) { output.WriteLine(message); }
        public static void LogWarning(object message) { output.WriteLine("Warning: " + message); }
        public static void LogError(object message) { output.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { output.WriteLine("Exception: " + exception); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }
}

// A stand-in for the Unity engine's gizmos, log and exceptions, not the engine itself: gizmos draw
// nothing and errors go to standard error. It holds only what the project's scripts, example and
// tests call.
using System;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class UnityException : SystemException
    {
    }

    public class UnassignedReferenceException : SystemException
    {
    }
}

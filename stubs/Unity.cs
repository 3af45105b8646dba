// Stand-in for UnityEngine: the few value types and the log the mod uses; Debug writes to the console.
using System;

namespace UnityEngine {
    public class MonoBehaviour { }

    public record struct Color(float r, float g, float b, float a = 1f);

    public record struct Vector2(float x, float y);

    public static class Debug {
        public static void LogError(object message) => Console.Error.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("[Exception] " + exception);
    }
}

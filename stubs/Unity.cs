/*
 * Stand-in for UnityEngine: MonoBehaviour, Time.unscaledTime, Application.streamingAssetsPath,
 * and a frame loop that calls each added component's Update once a frame, as the engine does.
 */
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    /// <summary>A component the engine updates every frame.</summary>
    public class MonoBehaviour(nint pointer) : Il2CppObjectBase(pointer)
    {
    }

    /// <summary>Engine time.</summary>
    public static class Time
    {
        /// <summary>Seconds since start, unaffected by the game's time scale.</summary>
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>Where the game's data files are; the host sets it.</summary>
    public static class Application
    {
        public static string streamingAssetsPath { get; set; } = "";
    }

    /// <summary>The engine's frame loop: advances time and calls every component's Update.</summary>
    public static class FrameLoop
    {
        private static readonly List<MonoBehaviour> Components = new();
        private static long _pointers = 1 << 20;

        internal static nint NextPointer() => (nint)Interlocked.Increment(ref _pointers);

        internal static void Add(MonoBehaviour component) => Components.Add(component);

        /// <summary>Runs frames of the given length until the seconds have passed.</summary>
        public static void Run(float seconds, float frameSeconds = 0.05f)
        {
            for (var left = seconds; left > 0; left -= frameSeconds)
            {
                Time.unscaledTime += Math.Min(frameSeconds, left);
                foreach (var component in Components.ToArray())
                    component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?.Invoke(component, null);
            }
        }

        /// <summary>Removes every component, as when the engine stops.</summary>
        public static void Clear() => Components.Clear();
    }
}

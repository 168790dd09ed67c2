/*
 * Compiles code ahead of the first brewing screen on a background task. It runs BrewWarmUp, then
 * prepares every method declared by each type in the BrewingHub.Core namespace of that assembly.
 * Next it prepares the listed adapter types and, recursively, all of their nested types. Any
 * exception ends the warm-up and only its message is written to the file log.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrewingHub.Core;

namespace BrewingHub.Adapters
{
    /// <summary>
    /// Pays the one-off cost of the first brewing screen while the plugin is being set up, so opening the station for the first time is as quick as every time after.
    /// </summary>
    internal static class CellarWarmUp
    {
        private const string CoreNamespace = "BrewingHub.Core";

        /// <summary>
        /// DeclaredOnly keeps inherited methods out, so each method is prepared only by the type
        /// that declares it; both static and instance, public and non-public, are included.
        /// </summary>
        private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        /// <summary>The adapter types whose methods, and those of their nested types, are compiled before the first brewing screen.</summary>
        private static readonly Type[] Adapters = new Type[]
        {
            typeof(BrewSession),
            typeof(GameBrewing),
            typeof(BrewTicker),
            typeof(WebPage),
            typeof(PageMessages),
            typeof(StackingUnits),
            typeof(OptionalLive),
            typeof(WebIcons),
            typeof(WebKeyboard),
            typeof(GameLanguage),
            typeof(BrewLog)
        };

        /// <param name="logFileOnly">The plugin's own file-only log line; a failure here is harmless, so it is only recorded there.</param>
        public static void Start(Action<string> logFileOnly)
        {
            // Runs on a thread-pool task so plugin setup does not wait for compilation; Start
            // returns at once.
            Task.Run(() =>
            {
                try
                {
                    BrewWarmUp.Run();

                    foreach (Type type in typeof(BrewWarmUp).Assembly.GetTypes())
                    {
                        // An exact namespace match, so types in child namespaces of Core are not
                        // prepared here.
                        if (type.Namespace == CoreNamespace)
                        {
                            Prepare(type);
                        }
                    }

                    foreach (Type type in Adapters)
                    {
                        Prepare(type);
                        PrepareNested(type);
                    }
                }
                catch (Exception ex)
                {
                    // One failure stops the rest of the warm-up; those methods are then compiled
                    // on first use.
                    logFileOnly($"warm-up failed, the first brewing screen may take a moment longer: {ex.Message}");
                }
            });
        }

        private static void Prepare(Type type)
        {
            // A type with open generic parameters has no concrete code to compile, so it is
            // skipped as a whole.
            if (type.ContainsGenericParameters)
            {
                return;
            }

            foreach (MethodInfo method in type.GetMethods(Declared))
            {
                // Abstract methods have no body, and open generic methods have no concrete form to
                // compile.
                if (!method.IsAbstract && !method.ContainsGenericParameters)
                {
                    RuntimeHelpers.PrepareMethod(method.MethodHandle);
                }
            }
        }

        private static void PrepareNested(Type type)
        {
            // Nested types are not returned by GetMethods on the outer type, so each level is
            // walked on its own.
            foreach (Type nested in type.GetNestedTypes(Declared))
            {
                Prepare(nested);
                PrepareNested(nested);
            }
        }
    }
}

/*
 * Applies settings as they change: a setting's value now and on each change, or an action now and
 * whenever any of several settings changes, both through ConfigEntryBase.SettingChanged.
 */
using BepInEx.Configuration;

namespace BrewingHub.Adapters;

/// <summary>
/// Keeps a part of the plug-in in step with its settings while the game runs.
/// </summary>
internal static class OptionalLive
{
    /// <summary>Applies the entry's value now and again after each change.</summary>
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply)
    {
        apply(entry.Value);
        entry.SettingChanged += (_, _) => apply(entry.Value);
    }

    /// <summary>Runs the action now and again when any of the entries changes.</summary>
    public static void Watch(Action apply, ConfigEntryBase[] entries)
    {
        apply();
        foreach (var entry in entries) entry.SettingChanged += (_, _) => apply();
    }
}

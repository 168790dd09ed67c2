/*
 * Moves single units through the stacking plug-in, a soft dependency: when it is loaded, one unit
 * of a stack leaves for the new owner and the rest stays under a new id; when it is not, nothing
 * can be split and whole stacks move instead.
 */
using BepInEx.Unity.IL2CPP;

namespace BrewingHub.Adapters;

/// <summary>
/// Splitting stacks, when the stacking plug-in is there to do it.
/// </summary>
internal static class StackingUnits
{
    /// <summary>Whether the stacking plug-in is loaded.</summary>
    public static bool IsPresent => IL2CPPChainloader.Instance.Plugins.ContainsKey(Plugin.StackingGuid);

    /// <summary>Null when the stacking plug-in is not loaded, else whether it moved one unit.</summary>
    public static bool? MoveOne(long instanceId, long fromOwnerId, long toOwnerId)
    {
        if (!IL2CPPChainloader.Instance.Plugins.TryGetValue(Plugin.StackingGuid, out var info)) return null;
        // Found by name, so this plug-in loads and runs without the other one.
        var moveOne = info.Instance.GetType().GetMethod("MoveOne", [typeof(long), typeof(long), typeof(long)]);
        return moveOne?.Invoke(info.Instance, [instanceId, fromOwnerId, toOwnerId]) is true;
    }
}

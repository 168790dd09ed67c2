/*
 * Stand-in for the stacking plug-in, which Brewing Hub uses when it is loaded: it moves one unit
 * of a stack to another owner with the game's own move. The unit leaves under the stack's own id
 * and the rest stays with the source under a new id.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;

namespace Stacking;

[BepInPlugin("com.dev.lorrinex.stacking", "Stacking", "1.0.0")]
public sealed class StackingPlugin : BasePlugin
{
    public override void Load()
    {
    }

    /// <summary>Moves one unit of a stack of two or more; false, with nothing changed, when the stack holds one
    /// or the game's move refuses it. The rest keeps the stack's age and use counts.</summary>
    public bool MoveOne(long instanceId, long fromOwnerId, long toOwnerId)
    {
        var items = GameSingleton.Existing<BattleLogicWorld>()?._ItemManager;
        var item = items?.GetItemData(instanceId);
        if (items == null || item == null || item.ItemCount < 2
            || !items.TryQuickMoveItem(instanceId, fromOwnerId, toOwnerId, true, true)) return false;
        var rest = items.Create(item.ItemConfigId, item.ItemCount - 1, fromOwnerId);
        (rest._StartTime_k__BackingField, rest._TimeLeft_k__BackingField) = (item._StartTime_k__BackingField, item._TimeLeft_k__BackingField);
        (rest._UseTimes_k__BackingField, rest._MaxUseTimes_k__BackingField) = (item._UseTimes_k__BackingField, item._MaxUseTimes_k__BackingField);
        item._ItemCount_k__BackingField = 1;
        return true;
    }
}

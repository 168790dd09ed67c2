/*
 * Stand-in for the game's world (GameCore.HotUpdate.Battle.Logic): agents, furniture with brewing
 * barrels, the item manager that owns every stack, and game time. Its rules are plain: a move
 * changes a stack's owner, a barrel starts from what is in it with the brewing settings, finishes
 * when its hours have passed and hands its bottles to the player when collected.
 */
using Il2CppInterop.Runtime.InteropTypes;
using Il2Cpp = Il2CppSystem.Collections.Generic;

namespace GameCore.HotUpdate.Battle.Logic;

/// <summary>Whether the world is still loading.</summary>
public enum WorldStateType { Loading, Running }

/// <summary>The loaded world.</summary>
public sealed class BattleLogicWorld : Il2CppObjectBase
{
    public ItemManager? _ItemManager;
    public AgentManager? _AgentManager;
    public GameTimeManager? _GameTimeManager;

    internal static BattleLogicWorld? Current => GameSingleton.Existing<BattleLogicWorld>();
}

/// <summary>Game time in whole hours.</summary>
public sealed class GameTimeManager : Il2CppObjectBase
{
    internal int Hour;

    public WorldStateType WorldStateType { get; set; } = WorldStateType.Running;

    public int GetHour() => Hour;
}

/// <summary>Anything in the world with an id.</summary>
public class Agent : Il2CppObjectBase
{
    public long InstanceId { get; internal set; }
    public int AgentConfigId { get; internal set; }
    internal readonly List<object> Components = new();
}

/// <summary>The player.</summary>
public sealed class LeadingRole : Agent
{
}

/// <summary>All agents of the world.</summary>
public sealed class AgentManager : Il2CppObjectBase
{
    internal readonly List<Agent> Agents = new();
    internal int HomeMapId;

    public Agent? GetAgent(long instanceId) => Agents.Find(agent => agent.InstanceId == instanceId);

    public LeadingRole? GetLeadingRole() => Agents.OfType<LeadingRole>().FirstOrDefault();

    public Il2Cpp.List<Agent> GetAllAgents() => new(Agents);

    public bool IsHomeMap(int mapId) => mapId == HomeMapId;
}

/// <summary>Finds an agent's components.</summary>
public static class AgentTools
{
    public static T? GetAgentComponent<T>(Agent agent) where T : class => agent.Components.OfType<T>().FirstOrDefault();
}

/// <summary>Makes a furniture cook.</summary>
public sealed class CookingComponent
{
}

/// <summary>Makes a furniture a brewing barrel: its state (0 idle, 1 brewing, 2 done) and its result.</summary>
public sealed class BrewComponent
{
    public int State;
    public int ResultItemId;
    public int ResultCount;
    public int TotalHours;
    internal int EndHour;
    internal bool IsLocked;

    public int GetRemainHours(int nowHour) => Math.Max(0, EndHour - nowHour);
}

/// <summary>A piece of furniture: storage, stove or brewing barrel.</summary>
public sealed class Furniture : Agent
{
    internal bool IsExcluded;
    internal List<int> Products = new();

    private BrewComponent? Brew => AgentTools.GetAgentComponent<BrewComponent>(this);

    private static ConfigManager Config => GameSingleton.Existing<ConfigManager>()!;

    private static ItemManager Items => BattleLogicWorld.Current!._ItemManager!;

    /// <summary>The drinks this barrel brews, one for each tier.</summary>
    public Il2Cpp.List<int> GetBrewProducts() => new(Brew == null ? [] : Products);

    public bool IsBrewLocked() => Brew?.IsLocked ?? false;

    /// <summary>Brews what is in the barrel: the food is used up and the drink of its tier is under way.</summary>
    public bool OnBrewStart()
    {
        var brew = Brew;
        if (brew == null || brew.State != 0 || brew.IsLocked) return false;
        Measure(out var count, out var sat, out _, out var tier, out var bottles, out var hours);
        if (count == 0 || sat < GetBrewSetting("Brew_MinSatiety", 25) || tier >= Products.Count) return false;
        Items.Items.RemoveAll(item => item.OwnerId == InstanceId);
        (brew.State, brew.ResultItemId, brew.ResultCount, brew.TotalHours) = (1, Products[tier], bottles, hours);
        brew.EndHour = GetBrewNowHour() + hours;
        return true;
    }

    /// <summary>0 when the barrel has bottles to collect, else 1.</summary>
    public int CheckBrewHarvestBlocked(long roleId) => Brew?.State == 2 ? 0 : 1;

    public static string GetBrewHarvestBlockedText(int code) => code == 1 ? "There is nothing to collect in this barrel." : "";

    /// <summary>Gives the bottles to the player and leaves the barrel idle; the number given.</summary>
    public int OnBrewHarvest(long roleId)
    {
        var brew = Brew;
        if (brew == null || brew.State != 2) return 0;
        Items.Create(brew.ResultItemId, brew.ResultCount, roleId);
        var count = brew.ResultCount;
        (brew.State, brew.ResultItemId, brew.ResultCount, brew.TotalHours) = (0, 0, 0, 0);
        return count;
    }

    /// <summary>The barrel's view is told its contents changed; nothing is cached here to refresh.</summary>
    public void OnBrewBagChanged()
    {
    }

    /// <summary>What the barrel's contents amount to: units, satiety, morale per satiety, and what they would brew.</summary>
    public void CalcBrewPreview(out int maxPortion, out float weightPerMouthful, out float effectSatiety,
        out int bottles, out int hours, out int tier, out int resultItemId)
    {
        Measure(out maxPortion, out weightPerMouthful, out var mood, out tier, out bottles, out hours);
        effectSatiety = weightPerMouthful > 0 ? mood / weightPerMouthful : 0;
        resultItemId = tier < Products.Count ? Products[tier] : 0;
    }

    private void Measure(out int count, out float sat, out float mood, out int tier, out int bottles, out int hours)
    {
        (count, sat, mood) = (0, 0f, 0f);
        foreach (var item in Items.GetItemDataList(InstanceId))
        {
            var row = Config._Config_Item_Dict![item.ItemConfigId];
            var uses = GetBrewUseTimes(item, row) * item.ItemCount;
            (count, sat, mood) = (count + item.ItemCount, sat + row.ValueDisplay1 * uses, mood + row.ValueDisplay2 * uses);
        }
        GetEffectiveTierThresholds(out var normalAt, out var goodAt);
        var quality = sat > 0 ? mood / sat : 0;
        tier = quality < normalAt ? 0 : quality < goodAt ? 1 : 2;
        bottles = Math.Clamp((int)(sat / GetEffectiveSatietyPerBottle()), 1, (int)GetBrewSetting("Brew_MaxBottle", 9));
        var hourBase = GetBrewSetting("Brew_HourBase", 24);
        var perSatiety = Config.TryGet_Config_GlobalSetting("Brew_HourPerSatiety")?.Params2 ?? 0.48f;
        var raw = Math.Clamp(hourBase + perSatiety * sat, hourBase, GetBrewSetting("Brew_HourMax", 168));
        hours = Math.Max(1, (int)Math.Round(raw * (1 - GetBrewTalentRatio("Buff/AE_BrewSpeedUp"))));
    }

    public static bool IsBrewBarrelOwner(long ownerId) =>
        BattleLogicWorld.Current?._AgentManager?.GetAgent(ownerId) is Furniture furniture && furniture.Brew != null;

    /// <summary>How many uses of an item one unit brings to a barrel.</summary>
    public static int GetBrewUseTimes(ItemData item, Config_Item row) => Math.Max(row.UseTimes, 1);

    public static void GetEffectiveTierThresholds(out float normalAt, out float goodAt)
    {
        var row = Config.TryGet_Config_GlobalSetting("Brew_TierThresholds");
        (normalAt, goodAt) = row == null ? (0f, 0.5f) : (row.Params1, row.Params2);
    }

    public static float GetEffectiveSatietyPerBottle() => GetBrewSetting("Brew_SatietyPerBottle", 25);

    /// <summary>A brewing setting's first parameter, or the fallback when the setting is missing.</summary>
    public static float GetBrewSetting(string key, float fallback) => Config.TryGet_Config_GlobalSetting(key)?.Params1 ?? fallback;

    /// <summary>How much a talent cuts brewing time, 0 when the player lacks it.</summary>
    public static float GetBrewTalentRatio(string talent) => GetBrewSetting(talent, 0);

    public static int GetBrewNowHour() => BattleLogicWorld.Current?._GameTimeManager?.GetHour() ?? 0;
}

/// <summary>One stack of items and who owns it.</summary>
public sealed class ItemData : Il2CppObjectBase
{
    public long _InstanceId_k__BackingField;
    public int _ItemConfigId_k__BackingField;
    public int _ItemCount_k__BackingField;
    public long _OwnerId_k__BackingField;
    public int _UseTimes_k__BackingField;
    public int _MaxUseTimes_k__BackingField;
    /// <summary>The hour the stack was made.</summary>
    public int _StartTime_k__BackingField;
    /// <summary>The hours it keeps from then.</summary>
    public int _TimeLeft_k__BackingField;

    public long InstanceId => _InstanceId_k__BackingField;
    public int ItemConfigId => _ItemConfigId_k__BackingField;
    public int ItemCount => _ItemCount_k__BackingField;
    public long OwnerId => _OwnerId_k__BackingField;
}

/// <summary>Every stack in the world.</summary>
public sealed class ItemManager : Il2CppObjectBase
{
    internal readonly List<ItemData> Items = new();
    private long _nextId = 100000;

    public ItemData? GetItemData(long instanceId) => Items.Find(item => item.InstanceId == instanceId);

    /// <summary>An owner's stacks in the order they were made.</summary>
    public Il2Cpp.List<ItemData> GetItemDataList(long ownerId) => new(Items.Where(item => item.OwnerId == ownerId));

    /// <summary>What the player carries, then what every piece of furniture holds.</summary>
    public Il2Cpp.List<ItemData> GetAllAvailableItems(long roleId) =>
        new(Items.Where(item => item.OwnerId == roleId)
            .Concat(Items.Where(item => BattleLogicWorld.Current?._AgentManager?.GetAgent(item.OwnerId) is Furniture)));

    /// <summary>Moves a whole stack to another owner; refused when the stack is not the source's, the target is
    /// unknown, or either side is a barrel that is brewing, done or locked.</summary>
    public bool TryQuickMoveItem(long instanceId, long fromOwnerId, long toOwnerId, bool isWhole, bool isQuiet)
    {
        var item = GetItemData(instanceId);
        var agents = BattleLogicWorld.Current?._AgentManager;
        if (item == null || item.OwnerId != fromOwnerId || agents?.GetAgent(toOwnerId) == null
            || IsClosedBarrel(agents, fromOwnerId) || IsClosedBarrel(agents, toOwnerId)) return false;
        item._OwnerId_k__BackingField = toOwnerId;
        return true;
    }

    public static bool IsExcludedFromCostPool(long ownerId) =>
        BattleLogicWorld.Current?._AgentManager?.GetAgent(ownerId) is Furniture { IsExcluded: true };

    /// <summary>Makes a new stack of an item for an owner, spoiling from now when the item has a life.</summary>
    public ItemData Create(int configId, int count, long ownerId, int age = 0)
    {
        var row = GameSingleton.Existing<ConfigManager>()?._Config_Item_Dict?.GetValueOrDefault(configId);
        var item = new ItemData
        {
            _InstanceId_k__BackingField = ++_nextId,
            _ItemConfigId_k__BackingField = configId,
            _ItemCount_k__BackingField = count,
            _OwnerId_k__BackingField = ownerId,
            _UseTimes_k__BackingField = row?.UseTimes ?? 0,
            _MaxUseTimes_k__BackingField = row?.UseTimes ?? 0,
            _StartTime_k__BackingField = Furniture.GetBrewNowHour() - age,
            _TimeLeft_k__BackingField = (int)((row?.Life ?? 0) * 24),
        };
        Items.Add(item);
        return item;
    }

    private static bool IsClosedBarrel(AgentManager agents, long ownerId) =>
        agents.GetAgent(ownerId) is { } agent && AgentTools.GetAgentComponent<BrewComponent>(agent) is { } brew
        && (brew.State != 0 || brew.IsLocked);
}

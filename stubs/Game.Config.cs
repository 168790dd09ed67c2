/*
 * Stand-in for the game's config side (GameCore.HotUpdate): the config manager with its item,
 * recipe, production, relief request, furniture and global setting tables, text lookup in the
 * current language, the language manager, the input switch held while a text field is typed into,
 * the singletons, the map and the neighbour and value helpers. The tables are filled from a world
 * file by StandIn.World.
 */
using GameCore.HotUpdate.Battle.Logic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2Cpp = Il2CppSystem.Collections.Generic;

namespace GameCore.HotUpdate;

/// <summary>The game's singletons by type.</summary>
public static class GameSingleton
{
    private static readonly Dictionary<System.Type, object> Instances = new();

    /// <summary>The instance of T, or null while there is none.</summary>
    public static T? Existing<T>() where T : class => Instances.TryGetValue(typeof(T), out var found) ? (T)found : null;

    /// <summary>Sets the instance of T.</summary>
    public static void Set<T>(T instance) where T : class => Instances[typeof(T)] = instance;
}

/// <summary>The language the game shows.</summary>
public static class LanguageManager
{
    /// <summary>A language code such as "en" or "zh".</summary>
    public static string CurrentLanguage { get; set; } = "en";
}

/// <summary>Whether the game's keys are held back while a text field is typed into.</summary>
public static class GameInput
{
    public static bool IsTextInputActive { get; set; }
}

/// <summary>The config tables.</summary>
public sealed class ConfigManager : Il2CppObjectBase
{
    public Il2Cpp.Dictionary<int, Config_Item>? _Config_Item_Dict;
    public Il2Cpp.Dictionary<int, Config_CookingRecipe>? _Config_CookingRecipe_Dict;
    public Il2Cpp.Dictionary<int, Config_ProductionList>? _Config_ProductionList_Dict;
    public Il2Cpp.Dictionary<int, Config_AidCommission>? _Config_AidCommission_Dict;
    public Il2Cpp.Dictionary<int, Config_Furniture>? _Config_Furniture_Dict;
    internal readonly Dictionary<string, Config_GlobalSetting> Settings = new();
    internal readonly Dictionary<string, Dictionary<string, string>> Texts = new();

    /// <summary>The text for a key in the current language, or the key itself when there is none.</summary>
    public string GetLocalTxt(string key) =>
        Texts.TryGetValue(key, out var byLanguage) && byLanguage.TryGetValue(LanguageManager.CurrentLanguage, out var text) ? text : key;

    public Config_GlobalSetting? TryGet_Config_GlobalSetting(string key) => Settings.GetValueOrDefault(key);
}

/// <summary>One item row.</summary>
public sealed class Config_Item
{
    public int ID;
    public string? ItemName;
    public string? ItemName_Local;
    public string? ItemDes1;
    public string? Icon;
    public string? WebIcon;
    public bool CanBrew;
    public int UseTimes;
    public float ValueDisplay1;
    public float ValueDisplay2;
    /// <summary>Days the item keeps; 0 for food that does not spoil.</summary>
    public float Life;
}

/// <summary>A cooking recipe's four possible results.</summary>
public sealed class Config_CookingRecipe
{
    public int FailItemID;
    public int NormalItemID;
    public int GoodItemID;
    public int PerfectItemID;
}

/// <summary>A production step: what it takes and what it makes.</summary>
public sealed class Config_ProductionList
{
    public Il2Cpp.List<int>? MaterialList;
    public Il2Cpp.List<int>? ProductID;
}

/// <summary>A relief request and the items it asks for.</summary>
public sealed class Config_AidCommission
{
    public Il2Cpp.List<int>? DemandItemIds;
}

/// <summary>A furniture row; its name is a text key.</summary>
public sealed class Config_Furniture
{
    public string? Name;
}

/// <summary>A global setting with its two parameters.</summary>
public sealed class Config_GlobalSetting
{
    public float Params1;
    public float Params2;
}

/// <summary>Which map the player is on.</summary>
public static class ExploreSearchStateManager
{
    internal static int CurrentMapId;

    public static int GetCurrentMapId() => CurrentMapId;
}

/// <summary>The neighbour rules: which furniture is the neighbour's basket.</summary>
public static class NeighborRules
{
    internal static int BasketFurnitureId;

    public static int GetBasketFurnitureId() => BasketFurnitureId;
}

/// <summary>An item's displayed values: slot 1 satiety, slot 2 morale.</summary>
public static class ItemValueDisplayHelper
{
    public static float GetEffectiveVD(ItemData item, Config_Item row, int slot) =>
        slot == 1 ? row.ValueDisplay1 : slot == 2 ? row.ValueDisplay2 : 0;
}

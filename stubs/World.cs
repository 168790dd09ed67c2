/*
 * Part of the game stand-in: loads a world file (JSON) into the game's singletons and gives a
 * host the player's hands: open and close the brewing screen, post from its page, let game hours
 * pass, switch the language, leave home and come back. The format is the sample in world/.
 */
using System.Text.Json.Nodes;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime.InteropTypes;

namespace StandIn;

/// <summary>A loaded world and what a player can do in it.</summary>
public sealed class World
{
    private readonly BattleLogicWorld _world;
    private readonly ReduxUISystem _screens = new();
    private readonly int _homeMap;

    private World(BattleLogicWorld world, int homeMap)
    {
        _world = world;
        _homeMap = homeMap;
    }

    public ItemManager Items => _world._ItemManager!;

    /// <summary>Reads a world file and makes it the game's world; its Web folder becomes the web root.</summary>
    public static World Load(string path)
    {
        var root = JsonNode.Parse(File.ReadAllText(path))!;
        UnityEngine.Application.streamingAssetsPath = Path.GetDirectoryName(Path.GetFullPath(path))!;
        LanguageManager.CurrentLanguage = (string?)root["language"] ?? "en";
        var config = new ConfigManager
        {
            _Config_Item_Dict = new(), _Config_CookingRecipe_Dict = new(), _Config_ProductionList_Dict = new(),
            _Config_AidCommission_Dict = new(), _Config_Furniture_Dict = new(),
        };
        foreach (var (key, texts) in Object(root["texts"]))
            config.Texts[key] = Object(texts).ToDictionary(text => text.Key, text => (string)text.Value!);
        foreach (var (key, values) in Object(root["settings"]))
            config.Settings[key] = new Config_GlobalSetting { Params1 = Number(values, 0), Params2 = Number(values, 1) };
        foreach (var item in Array(root["items"]))
            config._Config_Item_Dict[(int)item["id"]!] = new Config_Item
            {
                ID = (int)item["id"]!, ItemName = (string?)item["name"], ItemDes1 = (string?)item["des"],
                WebIcon = (string?)item["icon"], CanBrew = (bool?)item["canBrew"] ?? false, UseTimes = (int?)item["uses"] ?? 0,
                ValueDisplay1 = (float?)item["sat"] ?? 0, ValueDisplay2 = (float?)item["mood"] ?? 0, Life = (float?)item["life"] ?? 0,
            };
        var id = 0;
        foreach (var results in Array(root["recipes"]))
            config._Config_CookingRecipe_Dict[++id] = new Config_CookingRecipe
            {
                FailItemID = (int)results[0]!, NormalItemID = (int)results[1]!, GoodItemID = (int)results[2]!, PerfectItemID = (int)results[3]!,
            };
        foreach (var production in Array(root["productions"]))
            config._Config_ProductionList_Dict[++id] = new Config_ProductionList
            {
                MaterialList = Ints(production["materials"]), ProductID = Ints(production["products"]),
            };
        foreach (var request in Array(root["requests"]))
            config._Config_AidCommission_Dict[++id] = new Config_AidCommission { DemandItemIds = Ints(request) };

        var agents = new AgentManager { HomeMapId = (int?)root["homeMap"] ?? 1 };
        agents.Agents.Add(new LeadingRole { InstanceId = (long)root["role"]! });
        var products = Ints(root["products"]);
        foreach (var node in Array(root["furniture"]))
        {
            var furniture = new Furniture
            {
                InstanceId = (long)node["id"]!, AgentConfigId = (int)node["config"]!,
                IsExcluded = (bool?)node["excluded"] ?? false, Products = products,
            };
            config._Config_Furniture_Dict[furniture.AgentConfigId] = new Config_Furniture { Name = (string?)node["name"] };
            if ((bool?)node["stove"] == true) furniture.Components.Add(new CookingComponent());
            if (node["brew"] is { } brew)
                furniture.Components.Add(new BrewComponent
                {
                    State = (int?)brew["state"] ?? 0, ResultItemId = (int?)brew["result"] ?? 0, ResultCount = (int?)brew["count"] ?? 0,
                    TotalHours = (int?)brew["total"] ?? 0, EndHour = ((int?)root["hour"] ?? 0) + ((int?)brew["left"] ?? 0),
                    IsLocked = (bool?)brew["locked"] ?? false,
                });
            agents.Agents.Add(furniture);
        }
        NeighborRules.BasketFurnitureId = (int?)root["basket"] ?? 0;

        var world = new BattleLogicWorld
        {
            _AgentManager = agents, _ItemManager = new ItemManager(),
            _GameTimeManager = new GameTimeManager { Hour = (int?)root["hour"] ?? 0 },
        };
        GameSingleton.Set(config);
        GameSingleton.Set(world);
        var loaded = new World(world, agents.HomeMapId);
        GameSingleton.Set(loaded._screens);
        ExploreSearchStateManager.CurrentMapId = agents.HomeMapId;
        foreach (var stack in Array(root["stacks"]))
            world._ItemManager.Create((int)stack["item"]!, (int)stack["count"]!, (long)stack["owner"]!, (int?)stack["age"] ?? 0);
        return loaded;
    }

    /// <summary>The brewing screen, once it has been opened.</summary>
    public WebUI_Brew? Screen => _screens.GetUI(Il2CppInterop.Runtime.Il2CppType.Of<WebUI_Brew>())?.TryCast<WebUI_Brew>();

    /// <summary>Opens the brewing screen on a barrel.</summary>
    public void Open(long furnitureId) => _screens.OpenBrew(furnitureId);

    public void Close() => _screens.Close(typeof(WebUI_Brew));

    /// <summary>The brewing page posts a message, as its script would.</summary>
    public void Post(string message) => Screen?.OnWebMessage(message);

    /// <summary>Game hours pass; a brewing barrel whose hours are up is done.</summary>
    public void PassHours(int hours)
    {
        var time = _world._GameTimeManager!;
        time.Hour += hours;
        foreach (var agent in _world._AgentManager!.Agents)
            if (AgentTools.GetAgentComponent<BrewComponent>(agent) is { State: 1 } brew && brew.EndHour <= time.Hour)
                brew.State = 2;
    }

    public void Language(string code) => LanguageManager.CurrentLanguage = code;

    /// <summary>The player goes to another map, or back home.</summary>
    public void Travel(bool isHome) => ExploreSearchStateManager.CurrentMapId = isHome ? _homeMap : _homeMap + 1;

    private static IEnumerable<KeyValuePair<string, JsonNode?>> Object(JsonNode? node) => node?.AsObject() ?? [];

    private static IEnumerable<JsonNode> Array(JsonNode? node) => node?.AsArray().OfType<JsonNode>() ?? [];

    private static float Number(JsonNode? values, int index) => values?.AsArray() is { Count: var count } list && index < count ? (float)list[index]! : 0;

    private static Il2CppSystem.Collections.Generic.List<int> Ints(JsonNode? node) => new(Array(node).Select(value => (int)value));
}

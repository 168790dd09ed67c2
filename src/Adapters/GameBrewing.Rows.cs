/*
 * The part of GameBrewing that finds things in the game's tables: the food row for a config id,
 * cached while the config is the same object, and the home's brewing barrels, found by scanning
 * the agents only when the agents changed, after BarrelRescanSeconds, or when the open barrel is
 * not among the ids known.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;

namespace BrewingHub.Adapters;

internal sealed partial class GameBrewing
{
    /// <summary>The food row for a config id: whether it brews, and whether it spoils (a Life above 0).</summary>
    private Row RowOf(ConfigManager config, int configId)
    {
        // A new config object makes every cached row stale.
        if (config.Pointer != _rowsFor)
        {
            _rows.Clear();
            _rowsFor = config.Pointer;
        }
        if (_rows.TryGetValue(configId, out var row)) return row;
        Config_Item? item = null;
        var items = config._Config_Item_Dict;
        // An unknown id is cached too, as a row that does not brew.
        var isFound = items != null && items.TryGetValue(configId, out item) && item != null;
        return _rows[configId] = new Row(isFound ? item : null, isFound && item!.CanBrew, isFound && item!.Life > 0);
    }

    /// <summary>The home's brewing barrels as furniture, in the order the agents hold them.</summary>
    private List<Furniture> BarrelFurnitures(AgentManager agents, long? open, float now)
    {
        if (agents.Pointer != _barrelsFor || now - _barrelsScannedAt >= BarrelRescanSeconds
            || (open is { } openId && !_barrelIds.Contains(openId)))
        {
            _barrelIds.Clear();
            var all = agents.GetAllAgents();
            for (var i = 0; all != null && i < all.Count; i++)
            {
                var furniture = all[i]?.TryCast<Furniture>();
                if (furniture != null && AgentTools.GetAgentComponent<BrewComponent>(furniture) != null)
                    _barrelIds.Add(furniture.InstanceId);
            }
            _barrelsFor = agents.Pointer;
            _barrelsScannedAt = now;
        }
        var barrels = new List<Furniture>(_barrelIds.Count);
        // A known id whose furniture is gone is skipped until the next scan drops it.
        foreach (var id in _barrelIds)
            if (FurnitureOf(agents, id) is { } furniture) barrels.Add(furniture);
        return barrels;
    }
}

/*
 * Immutable records that snapshot the cellar: stacks of stock, barrels each holding one queued
 * result and their contents, and the cellar tying these to its rules, catalog and open barrel. The
 * open barrel is resolved by passing OpenId to BarrelOf.
 */
using System.Collections.Generic;

namespace BrewingHub.Core;

/// <summary>A group of identical items — one row of the 入库 list.</summary>
/// <param name="HoursLeft">Null for non-perishable stock; when &lt;= 0 the item has gone bad.</param>
/// <param name="Sat">The item's saturation stat.</param>
/// <param name="Mood">The item's mood stat.</param>
public sealed record Stack(long InstanceId, int ItemId, int Count, long OwnerId,
    string Place, double? HoursLeft, double Sat, double Mood)
{
    /// <summary>
    /// The relational pattern is false for null, so non-perishable stock never counts as spoiled; 0
    /// or -1.5 hours spoils, 0.5 does not.
    /// </summary>
    public bool IsSpoiled => HoursLeft is <= 0;
}

/// <summary>
/// Where a barrel stands, as the game numbers it: 0 idle (also called empty), 1 brewing, 2 done.
/// </summary>
public enum BarrelState
{
    Idle = 0,
    /// <summary>The same state as Idle: nothing brewing and nothing to collect.</summary>
    Empty = 0,
    Brewing = 1,
    Done = 2,
}

/// <summary>
/// A barrel and the one result queued in it.
/// </summary>
/// <param name="ResultItemId">What it becomes.</param>
/// <param name="ResultCount">How many.</param>
/// <param name="RemainHours">Hours left.</param>
/// <param name="TotalHours">The cycle it set out with.</param>
/// <param name="Contents">Filling</param>
public sealed record Barrel(long FurnitureId, string Name, BarrelState State, bool IsLocked,
    int ResultItemId, int ResultCount, int RemainHours, int TotalHours,
    IReadOnlyList<Stack> Contents);

/// <param name="OpenId">The furniture id filling the 灌装 pane.</param>
/// <param name="OpenMix">The tally of the open barrel's contents.</param>
public sealed record Cellar(long RoleId, Rules Rules, Catalog Catalog,
    IReadOnlyList<Stack> Stock, IReadOnlyList<Barrel> Barrels,
    long? OpenId, Mix OpenMix, bool CanSplit)
{
    /// <summary>The barrel filling the 灌装 pane, or null.</summary>
    public Barrel? Open => OpenId is { } id ? BarrelOf(id) : null;

    /// <summary>
    /// A linear scan in list order: the first barrel with a matching id wins, and any later
    /// duplicate is never reached.
    /// </summary>
    public Barrel? BarrelOf(long furnitureId)
    {
        foreach (var barrel in Barrels)
        {
            if (barrel.FurnitureId == furnitureId) return barrel;
        }
        // Reached when no id matches or Barrels is empty.
        return null;
    }
}

/*
 * Immutable records describe ingredients, food table rows and tiered drinks with the recipes each
 * feeds, and a catalog bundles them with an item id to name-and-icon map. Ingredient quality is
 * mood divided by satiation, and falls back to 0 when satiation is zero or negative. A drink's
 * position in the catalog list is its tier for both lookups, which return null rather than
 * throwing.
 */
using System;
using System.Collections.Generic;

namespace BrewingHub.Core;

/// <summary>An edible ingredient — the inputs to the brewing system.</summary>
public sealed record Ingredient(
    int Id,
    string Name,
    string Icon,
    double Sat,
    double Mood,
    bool IsDish,
    double? LifeHours)
{
    /// <summary>Mood-per-satiation quality score.</summary>
    public double Quality => Sat > 0 ? Mood / Sat : 0;
}

/// <summary>A row of the food item table (every item, not just edible ingredients).</summary>
public sealed record FoodRow(
    int Id,
    string Name,
    string IconName,
    double Sat,
    double Mood,
    double? LifeHours);

/// <summary>One tier of the brewing chain.</summary>
public sealed record Drink(
    int Tier,
    int ItemId,
    string Name,
    string Icon,
    string Description,
    IReadOnlyList<Use> UsedIn,
    int Asks);

/// <summary>A (recipe → used-with list) pair, used by Drink.UsedIn.</summary>
public sealed record Use(int MakesId, IReadOnlyList<int> WithIds);

/// <summary>Master catalog.</summary>
public sealed record Catalog(
    IReadOnlyDictionary<int, Ingredient> Ingredients,
    IReadOnlyList<Drink> Drinks,
    IReadOnlyDictionary<int, (string Name, string Icon)> Items)
{
    /// <summary>
    /// Shared instance with no entries, so DrinkOf yields null for every tier and TierOf yields
    /// null for every id.
    /// </summary>
    public static readonly Catalog Empty = new(
        new Dictionary<int, Ingredient>(),
        Array.Empty<Drink>(),
        new Dictionary<int, (string, string)>());

    /// <summary>Look up a drink by tier index (0..N).</summary>
    public Drink? DrinkOf(int tier) =>
        tier >= 0 && tier < Drinks.Count ? Drinks[tier] : null;

    /// <summary>Reverse-lookup the 0-based tier for an item id.</summary>
    public int? TierOf(int itemId)
    {
        // Linear scan returning list position, not Drink.Tier; with duplicate item ids the
        // earliest drink wins, e.g. id 7 at positions 1 and 3 gives 1.
        for (var i = 0; i < Drinks.Count; i++)
            if (Drinks[i].ItemId == itemId) return i;
        // Reached when no drink carries the id.
        return null;
    }
}

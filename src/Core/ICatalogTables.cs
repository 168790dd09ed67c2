/*
 * The game's config tables as CatalogBuild reads them: plain lists of ids, food rows and names,
 * each walked lazily so the build can pause between rows.
 */
namespace BrewingHub.Core;

/// <summary>
/// What a catalog is built from.
/// </summary>
public interface ICatalogTables
{
    /// <summary>The drink item ids, one for each tier in order.</summary>
    IReadOnlyList<int> Drinks { get; }

    /// <summary>The icon index, or null while the icon scan still runs.</summary>
    IconIndex? Icons { get; }

    /// <summary>Every item id each cooking recipe can produce.</summary>
    IEnumerable<IReadOnlyList<int>> RecipeResults();

    /// <summary>One entry per item row; null for a row that cannot be brewed.</summary>
    IEnumerable<FoodRow?> Foods();

    /// <summary>Every production step, as what it takes and what it makes.</summary>
    IEnumerable<(IReadOnlyList<int> Materials, IReadOnlyList<int> Products)> Productions();

    /// <summary>The item ids each relief request asks for.</summary>
    IEnumerable<IReadOnlyList<int>> Requests();

    /// <summary>An item's name and icon name, or null for an unknown id.</summary>
    (string Name, string? Icon)? Item(int id);

    /// <summary>An item's description, empty when it has none.</summary>
    string Description(int id);
}

/*
 * Carries, alongside the cellar, the set of barrels marked to brew again and the spoiling-first
 * flag; None means none marked, spoiling-first on.
 */
namespace BrewingHub.Core;

/// <summary>
/// What the page's state needs besides the cellar: which barrels are set to
/// brew again, and whether soon-to-spoil stock is used first.
/// </summary>
public sealed record BrewExtras(IReadOnlySet<long> Again, bool IsSpoilingFirst)
{
    public static readonly BrewExtras None = new BrewExtras(new HashSet<long>(), true);
}

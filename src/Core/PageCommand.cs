/*
 * Turns raw strings from the embedded page into a closed set of typed command records, and returns
 * null instead of throwing for anything foreign or malformed. IsOurs filters on the prefix, and
 * Parse then strips it. Parse handles diagnostics first, because their free text may itself
 * contain pipes. It then splits the rest on '|' and matches the verb and field count together, and
 * small validators check each argument. Parse is static and keeps no state, so any thread may call
 * it in any order.
 */
using System;
using System.Globalization;

namespace BrewingHub.Core;

/// <summary>
/// What came back over the page's IPC channel.
/// 
/// Everything the page sends is an intent, and page input is never trusted.
/// Everything parsed here came from a page it cannot fully trust: an unknown
/// shape is NOT an error and never throws - it parses to null.
/// </summary>
public abstract record PageCommand
{
    /// <summary>All this module's traffic starts with this prefix.</summary>
    public const string Prefix = "slmod|brewinghub|";

    /// <summary>
    /// The private constructor means only the nested records can derive from PageCommand. Every
    /// non-null result of Parse is therefore one of the records declared here.
    /// </summary>
    private PageCommand()
    {
    }

    /// <summary>All this module's traffic has this prefix - ignore everything else.</summary>
    public static bool IsOurs(string message) =>
        message is not null && message.StartsWith(Prefix, StringComparison.Ordinal);

    /// <summary>
    /// Null for anything that is not ours or does not match the grammar.
    ///
    /// <c>slmod|brewinghub|diag|TEXT</c>        a generic diagnostic note
    /// <c>slmod|brewinghub|ready</c>            page initialised
    /// <c>slmod|brewinghub|noscript</c>         the page's scripts never ran
    /// <c>slmod|brewinghub|focus|0&#124;1</c>     a search input lost/gained keyboard focus
    /// <c>slmod|brewinghub|load|N</c>           load the open barrel for drink tier N (0 to 2)
    /// <c>slmod|brewinghub|add|ID</c>           add one unit of item ID to the open barrel
    /// <c>slmod|brewinghub|remove|ID</c>        take one unit of item ID out of the open barrel
    /// <c>slmod|brewinghub|empty</c>            empty the open barrel into the bag
    /// <c>slmod|brewinghub|collect|N</c>        collect a SPECIFIC barrel
    /// <c>slmod|brewinghub|collectagain</c>     collect the open barrel and brew the same again
    /// <c>slmod|brewinghub|rebrew|N|0&#124;1</c>   a barrel's brew-again switch
    /// 
    /// The verb is matched EXACTLY rather than as a prefix: slmod|brewinghub|load|2 must
    /// not also decode as load|2|junk.
    /// </summary>
    public static PageCommand? Parse(string message)
    {
        // The prefix check is ordinal and case-sensitive, so "SLMOD|brewinghub|ready" yields null.
        if (message is null || !IsOurs(message)) return null;
        // For "slmod|brewinghub|ready" the body is "ready". A message that is exactly the prefix
        // leaves an empty body, which reaches the switch as verb "" and yields null.
        var body = message[Prefix.Length..];

        // A generic diagnostic: checked BEFORE the switch - verb matching is
        // exact, so letting "diag" fall through would drop it on the floor.
        if (body.StartsWith("diag|", StringComparison.Ordinal))
            return new Note(body["diag|".Length..]);

        // Split keeps empty fields, so a trailing pipe changes the count. "ready|" gives two parts
        // and no arm matches. "add|" gives ["add", ""], and TryId rejects the empty string. A bare
        // "diag" with no pipe also ends up here and returns null.
        var parts = body.Split('|');
        // Split always returns at least one element, so parts[0] cannot be out of range.
        var verb = parts[0];

        // The arms match the verb and the exact part count together, then run the guard; each out
        // variable is used only in an arm whose guard succeeded. Verbs are case-sensitive, so
        // "Ready" is null. For example, "rebrew|42|1" gives parts ["rebrew", "42", "1"], TryLongId
        // yields 42 and IsSwitch accepts "1", producing Rebrew(42, true). "load|3" fails TryTier's
        // range and falls to null. Because NumberStyles.None allows no sign or whitespace, "-1",
        // "+5" and " 1" are rejected. "add|3000000000" overflows int and is rejected, while the
        // same digits after "collect" fit a long and are accepted.
        return (verb, parts.Length) switch
        {
            ("ready", 1)       => new Ready(),
            ("noscript", 1)    => new NoScript(),
            ("focus", 2) when IsSwitch(parts[1]) => new Focus(parts[1] == "1"),
            // Load the open barrel for a drink tier.
            ("load", 2) when TryTier(parts[1], out var tier) => new Load(tier),
            ("add", 2) when TryId(parts[1], out var add) => new Add(add),
            ("remove", 2) when TryId(parts[1], out var remove) => new Remove(remove),
            // Empty the open barrel. No id is sent.
            ("empty", 1) => new Empty(),
            // Collect a SPECIFIC barrel, named by its furniture id.
            ("collect", 2) when TryLongId(parts[1], out var collectId) => new Collect(collectId),
            ("collectagain", 1) => new CollectAgain(),
            ("rebrew", 3) when TryLongId(parts[1], out var id) && IsSwitch(parts[2]) => new Rebrew(id, parts[2] == "1"),
            _ => null
        };
    }

    /// <summary>
    /// Flags travel as 0/1, not <c>true</c>/<c>false</c>.
    /// </summary>
    private static bool IsSwitch(string text) => text is "0" or "1";

    /// <summary>A drink tier from 0 to 2.</summary>
    private static bool TryTier(string text, out int tier) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out tier) && tier is >= 0 and <= 2;

    /// <summary>
    /// Item ids are positive ints on the wire.
    /// </summary>
    private static bool TryId(string text, out int id) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out id) && id > 0;

    /// <summary>
    /// Furniture ids are positive longs on the wire.
    /// </summary>
    private static bool TryLongId(string text, out long id) =>
        long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out id) && id > 0;

    /// <summary>The page is up and its scripts are running.</summary>
    public sealed record Ready : PageCommand;

    /// <summary>
    /// The page's scripts never ran.
    /// </summary>
    public sealed record NoScript : PageCommand;

    /// <summary>
    /// A generic diagnostic from the page. Deliberately dumb: the CONSUMER
    /// decides what a note means, so a new diagnostic is a page-side change only.
    /// </summary>
    public sealed record Note(string Text) : PageCommand;

    /// <summary>
    /// A search input gained (<paramref name="IsTyping"/> true) or lost
    /// keyboard focus.
    /// </summary>
    public sealed record Focus(bool IsTyping) : PageCommand;

    /// <summary>
    /// Load the open barrel for a drink tier, 0 to 2.
    /// </summary>
    public sealed record Load(int Tier) : PageCommand;

    /// <summary>
    /// Add one unit of an item to the open barrel.
    /// </summary>
    public sealed record Add(int ItemId) : PageCommand;

    /// <summary>Take one unit of an item back out of the open barrel.</summary>
    public sealed record Remove(int ItemId) : PageCommand;

    /// <summary>
    /// Empty the open barrel into the bag.
    /// </summary>
    public sealed record Empty : PageCommand;

    /// <summary>
    /// Collect the barrel a furniture id names.
    /// 
    /// Distinct from <see cref="Empty"/> deliberately: Empty names no
    /// barrel, whereas Collect names exactly the one the player chose.
    /// </summary>
    public sealed record Collect(long FurnitureId) : PageCommand;

    /// <summary>
    /// Collect the open barrel and brew the same again.
    /// </summary>
    public sealed record CollectAgain : PageCommand;

    /// <summary>
    /// Set a barrel's brew-again switch.
    /// </summary>
    public sealed record Rebrew(long FurnitureId, bool IsOn) : PageCommand;
}

/*
 * Turns a Cellar plus BrewExtras into the page's state JSON, and a Catalog into a separate
 * catalogue JSON, both built through Json.Object. State sends the open barrel, the open mix as
 * BrewMath computes it, the barrel's grouped contents, one plan per tier, nudges, unspoiled shelf
 * totals, reach figures and a row for every barrel. Items are referred to by numeric id
 * throughout, and the page resolves them against the catalogue message. Doubles pass through
 * Round, and furniture ids and object keys are written as invariant-culture strings.
 */
using System.Globalization;
using System.Text.Json;

namespace BrewingHub.Core;

/// <summary>
/// The page's state, serialised.
///
/// The catalogue is sent on its own (<see cref="Catalog"/>) and the state only
/// carries ids, the one shape every drink and dish is drawn from.
/// </summary>
public static class BrewView
{
    /// <summary>
    /// What the page is told when there's no barrel open to show.
    ///
    /// Built once rather than per poll: the state is polled a few times a second, a
    /// branch in there is free but writing JSON by hand for a handful of delegates
    /// isn't, and this is the case that happens most — a keeper reading notes, not
    /// brewing.
    /// </summary>
    public static string NoState() => Hidden;
    /// <summary>
    /// A planned stack with less than this many hours left is flagged urgent.
    /// </summary>
    private const int UrgentHours = 24;

    /// <summary>
    /// Written once when the type initialises, and every NoState call returns the same object
    /// holding only show set to false.
    /// </summary>
    private static readonly string Hidden = Json.Object(json =>
    {
        json.WriteBoolean("show", false);
    });

    /// <summary>
    /// Built fresh on every call. The order of keys below is the order the page receives them in.
    /// </summary>
    public static string State(Cellar cellar, BrewExtras extras)
    {
        return Json.Object(json =>
        {
            var open = cellar.Open;
            var rules = cellar.Rules;
            var mix = cellar.OpenMix;
            // The mix figures describe the open barrel's mix, and WriteReach reuses the same brew.
            var brew = BrewMath.Of(rules, mix);
            // With no barrel open, contents is an empty array: grouped contents come out empty and
            // plans are drawn from shelf stock alone.
            var contents = open?.Contents ?? Array.Empty<Stack>();

            // `show` says whether there's a barrel open at all.
            json.WriteBoolean("show", open is not null);
            json.WriteBoolean("spoilingFirst", extras.IsSpoilingFirst);
            json.WriteBoolean("canSplit", cellar.CanSplit);
            WriteRules(json, rules);

            if (open is not null)
            {
                json.WriteStartObject("barrel");
                // Written as a string, the same form Id gives object keys.
                json.WriteString("id", Id(open.FurnitureId));
                // The state goes out as the enum's integer value, so the page must match the
                // BarrelState numbering.
                json.WriteNumber("state", (int)open.State);
                json.WriteBoolean("locked", open.IsLocked);
                json.WriteBoolean("again", extras.Again.Contains(open.FurnitureId));
                json.WriteEndObject();
            }

            WriteBrew(json, "mix", brew);

            json.WriteStartArray("contents");
            // Stacks of the same item are merged. For example, two stacks of item 12 holding 3 and
            // 2 become one entry with id 12 and n 5.
            foreach (var group in contents.GroupBy(stack => stack.ItemId))
            {
                json.WriteStartObject();
                json.WriteNumber("id", group.Key);
                json.WriteNumber("n", group.Sum(stack => stack.Count));
                json.WriteEndObject();
            }

            json.WriteEndArray();

            // Planned against what's in the barrel, not just what's on the shelf,
            // because loading tops a barrel up rather than only filling an empty one.
            json.WriteStartArray("plans");
            // Materialised once, so the three plans below read the same list instead of re-running
            // the concatenation.
            var available = cellar.Stock.Concat(contents).ToList();
            // Always three entries, indexed by tier 0 to 2, with null where a tier cannot be made.
            for (var tier = 0; tier < 3; tier++)
            {
                // Uses the same Planner.For call as BrewRun.Load's first check, so a non-null plan
                // here matches whether Load will go ahead.
                WritePlan(json, Planner.For(rules, available, tier, extras.IsSpoilingFirst, cellar.CanSplit));
            }

            json.WriteEndArray();

            // Only a barrel being filled is worth suggesting changes to.
            json.WriteStartArray("nudges");
            // The nudges array is always present, and stays empty for a missing, brewing, finished
            // or locked barrel.
            if (open is not null && open.State == BarrelState.Idle && !open.IsLocked)
            {
                foreach (var nudge in Nudges.For(rules, mix, contents, cellar.Stock, extras.IsSpoilingFirst, cellar.CanSplit))
                {
                    WriteNudge(json, nudge);
                }
            }

            json.WriteEndArray();

            // What's on the shelves, summed per item the same way the planner
            // uses it. Spoiled stock doesn't count — the planner won't touch it.
            json.WriteStartObject("have");
            foreach (var group in cellar.Stock.Where(stack => !stack.IsSpoiled)
                                         .GroupBy(stack => stack.ItemId))
            {
                // JSON object keys must be strings, so item ids go through Id. The sums count
                // every unspoiled stack wherever it sits.
                json.WriteNumber(Id(group.Key), group.Sum(stack => stack.Count));
            }

            json.WriteEndObject();

            // Always written, whether or not a barrel is open; with nothing open the brew count
            // presumably drives reach to the top tier.
            WriteReach(json, cellar.Catalog, rules, mix, brew);

            json.WriteStartArray("barrels");
            // Every barrel is listed, not only the open one, each with its own again flag and open
            // marker.
            foreach (var barrel in cellar.Barrels)
            {
                WriteBarrel(json, cellar, barrel, extras);
            }

            json.WriteEndArray();
        });
    }

    /// <summary>
    /// The fixed part of the page's view: what ingredients and drinks look like.
    ///
    /// Sent on its own instead of ridden along on every state message, since it
    /// doesn't change while the game is running.
    /// </summary>
    public static string Catalog(Catalog catalog)
    {
        return Json.Object(json =>
        {
            json.WriteStartArray("ings");
            // Sorted by id so the array comes out in the same order on each send. Drinks and items
            // keep the catalogue's own order.
            foreach (var ingredient in catalog.Ingredients.Values.OrderBy(ingredient => ingredient.Id))
            {
                json.WriteStartObject();
                json.WriteNumber("id", ingredient.Id);
                json.WriteString("name", ingredient.Name);
                WriteIcon(json, ingredient.Icon);
                json.WriteNumber("sat", Round(ingredient.Sat));
                json.WriteNumber("mood", Round(ingredient.Mood));
                json.WriteBoolean("dish", ingredient.IsDish);
                json.WriteEndObject();
            }

            json.WriteEndArray();

            json.WriteStartArray("drinks");
            foreach (var drink in catalog.Drinks)
            {
                json.WriteStartObject();
                json.WriteNumber("tier", drink.Tier);
                json.WriteNumber("id", drink.ItemId);
                json.WriteString("name", drink.Name);
                WriteIcon(json, drink.Icon);
                json.WriteString("des", drink.Description);
                json.WriteNumber("asks", drink.Asks);

                // Each use of the drink: what it makes, and with which items.
                json.WriteStartArray("used");
                foreach (var use in drink.UsedIn)
                {
                    json.WriteStartObject();
                    json.WriteNumber("make", use.MakesId);
                    json.WriteStartArray("with");
                    foreach (var id in use.WithIds)
                    {
                        json.WriteNumberValue(id);
                    }

                    json.WriteEndArray();
                    json.WriteEndObject();
                }

                json.WriteEndArray();
                json.WriteEndObject();
            }

            json.WriteEndArray();

            json.WriteStartObject("items");
            // Each Items value is deconstructed into its name and icon.
            foreach (var (id, (name, icon)) in catalog.Items)
            {
                json.WriteStartObject(Id(id));
                json.WriteString("name", name);
                WriteIcon(json, icon);
                json.WriteEndObject();
            }

            json.WriteEndObject();
        });
    }

    private static void WriteRules(Utf8JsonWriter json, Rules rules)
    {
        json.WriteStartObject("rules");
        json.WriteNumber("low", Round(rules.Low));
        json.WriteNumber("high", Round(rules.High));
        json.WriteNumber("per", Round(rules.PerBottle));
        // The bottle limit is an integer and skips Round.
        json.WriteNumber("max", rules.MaxBottles);
        json.WriteNumber("min", Round(rules.MinSatiety));
        json.WriteNumber("speed", Round(rules.SpeedCut));
        json.WriteEndObject();
    }

    private static void WriteBrew(Utf8JsonWriter json, string name, Brew brew)
    {
        json.WriteStartObject(name);
        json.WriteNumber("count", brew.Count);
        json.WriteNumber("sat", Round(brew.Sat));
        json.WriteNumber("mood", Round(brew.Mood));
        json.WriteNumber("q", Round(brew.Quality));
        json.WriteNumber("tier", brew.Tier);
        json.WriteNumber("bottles", brew.Bottles);
        json.WriteBoolean("canStart", brew.CanStart);

        // Hours is written as it stands, without rounding.
        json.WriteNumber("hours", brew.Hours);

        // The overflow BrewMath reports, so the page doesn't re-derive it.
        json.WriteNumber("wasted", Round(brew.Wasted));

        json.WriteNumber("next", Round(brew.NextBottle));
        json.WriteEndObject();
    }

    private static void WritePlan(Utf8JsonWriter json, Plan? plan)
    {
        if (plan is null)
        {
            // A null plan is written as a null array entry rather than skipped, which keeps each
            // plan at the index of its tier.
            json.WriteNullValue();
            return;
        }

        json.WriteStartObject();
        json.WriteNumber("tier", plan.Tier);

        // The rest of the brew card's numbers, so the keeper can read what the next
        // drink would be like before they've loaded it.
        json.WriteNumber("bottles", plan.Brew.Bottles);
        json.WriteNumber("q", Round(plan.Brew.Quality));
        json.WriteNumber("hours", plan.Brew.Hours);
        json.WriteNumber("wasted", Round(plan.Brew.Wasted));

        json.WriteStartArray("takes");
        foreach (var take in plan.Takes)
        {
            json.WriteStartObject();
            json.WriteNumber("id", take.Stack.ItemId);
            json.WriteNumber("n", take.Units);
            json.WriteString("where", take.Stack.Place);

            // Shown so a drink based on something about to spoil is a
            // choice the player can see rather than a surprise.
            json.WriteBoolean("urgent",
                take.Stack.HoursLeft is { } left && left < UrgentHours);
            json.WriteEndObject();
        }

        json.WriteEndArray();

        json.WriteEndObject();
    }

    private static void WriteNudge(Utf8JsonWriter json, Nudge nudge)
    {
        // The reason is given as fields for the page to phrase, not as a sentence
        // built here: the sentence depends on the language and on the drink's name,
        // and the server doesn't hold either of those the way the page does.
        json.WriteStartObject();
        // Any kind other than Add is written as remove.
        json.WriteString("kind", nudge.Kind == NudgeKind.Add ? "add" : "remove");
        json.WriteNumber("id", nudge.Stack.ItemId);
        json.WriteNumber("n", nudge.Units);
        json.WriteString("where", nudge.Stack.Place);
        json.WriteNumber("tier", nudge.Next.Tier);
        json.WriteNumber("bottles", nudge.Next.Bottles);
        json.WriteEndObject();
    }

    /// <summary>
    /// What it takes to step up a tier, per ingredient that has any satiety.
    ///
    /// An empty barrel is judged against the top tier. An ingredient with no
    /// answer is left out.
    /// </summary>
    private static void WriteReach(Utf8JsonWriter json, Catalog catalog, Rules rules,
        Mix mix, Brew brew)
    {
        // At the top tier there's nothing to step up to, so say what keeps the
        // brew there instead.
        var keeps = brew.Count > 0 && brew.Tier == 2;
        // A brew at tier 0 aims at tier 1, one at tier 2 stays at 2 with reachKeeps true, and an
        // empty barrel aims at 2 with reachKeeps false.
        var tier = brew.Count > 0 ? Math.Min(2, brew.Tier + 1) : 2;
        json.WriteNumber("reachTier", tier);
        json.WriteBoolean("reachKeeps", keeps);

        json.WriteStartObject("reach");
        foreach (var ingredient in catalog.Ingredients.Values)
        {
            // Ingredients with zero or negative satiety get no entry at all.
            if (ingredient.Sat <= 0)
            {
                continue;
            }

            // A null from ToReach leaves the ingredient out.
            var more = keeps
                ? BrewMath.KeepsTop(rules, mix, ingredient.Sat, ingredient.Mood)
                : BrewMath.ToReach(rules, mix, ingredient.Sat, ingredient.Mood, tier);
            if (more is { } units)
            {
                json.WriteNumber(Id(ingredient.Id), units);
            }
        }

        json.WriteEndObject();
    }

    private static void WriteBarrel(Utf8JsonWriter json, Cellar cellar, Barrel barrel, BrewExtras extras)
    {
        json.WriteStartObject();
        json.WriteString("id", Id(barrel.FurnitureId));
        json.WriteString("name", barrel.Name);
        json.WriteNumber("state", (int)barrel.State);
        json.WriteNumber("result", barrel.ResultItemId);
        // A result item that has no tier in the catalogue is sent as -1.
        json.WriteNumber("tier", cellar.Catalog.TierOf(barrel.ResultItemId) ?? -1);
        json.WriteNumber("bottles", barrel.ResultCount);

        // Clamped at zero.
        json.WriteNumber("remain", Math.Max(0, barrel.RemainHours));
        json.WriteNumber("total", Math.Max(0, barrel.TotalHours));
        json.WriteBoolean("again", extras.Again.Contains(barrel.FurnitureId));

        // Whether this is the barrel that's open in the game. Said rather than
        // implied, so the page never confuses it with the others.
        json.WriteBoolean("open", barrel.FurnitureId == cellar.OpenId);
        json.WriteEndObject();
    }

    /// <summary>
    /// The icon, or null when there is none.
    /// </summary>
    private static void WriteIcon(Utf8JsonWriter json, string? icon)
    {
        if (icon is null)
        {
            // The key is always written, with an explicit null when there is no icon.
            json.WriteNull("icon");
        }
        else
        {
            json.WriteString("icon", icon);
        }
    }

    /// <summary>
    /// The invariant culture keeps the digits free of culture-specific characters.
    /// </summary>
    private static string Id(long id) => id.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Dropping sub-0.001 noise makes the page only repaint on a real change.
    /// </summary>
    private static double Round(double value) => Math.Round(value, 3);
}

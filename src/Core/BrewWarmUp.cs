/*
 * Runs the menu's first-queue work once over a small hand-built cellar and returns counts of what
 * each part produced. A made-up catalog feeds the spare and held stacks. Those stacks feed the
 * cellar, the plan and nudge calls, four feed sends, a held-stack print, two stack-memo sweeps and
 * one page command parse. The send callback keeps the last JSON it gets, and the catalog's food
 * count is read back from that JSON.
 */
using System.Text.Json;

namespace BrewingHub.Core;

/// <summary>What the first queue pass touched — the thing being warmed.</summary>
public readonly record struct WarmUpResult(
    int Plans, int Nudges, int CatalogFoods, int Sends, int KeptStacks, bool HasCommand);

/// <summary>
/// The work a fresh menu does on its first queue, with nothing live: the pure core's cold
/// paths, the game-free serializers, and the page command parser. Every input is made up,
/// so nobody's cellar is touched.
/// </summary>
public static class BrewWarmUp
{
    private const long Role = 1;
    private const long Chest = 50;

    // A named barrel, so the label arm of the barrel echo runs too.
    private const long BarrelId = 700;
    private const int Berry = 101;
    private const int Mushroom = 102;
    private const int Potato = 103;

    public static WarmUpResult Run()
    {
        Catalog catalog = MadeUpCatalog();
        Rules rules = Rules.Shipped;

        // Role gets the Bag place and Chest gets the Chest place; the last berry has zero hours
        // left and the potato has no hours given.
        var spares = new List<Stack>
        {
            Of(catalog, 1, Berry, 25, Role, hours: 40),
            Of(catalog, 2, Mushroom, 25, Chest, hours: 30),
            Of(catalog, 3, Potato, 12, Chest),
            Of(catalog, 4, Berry, 3, Role, hours: 0),
        };

        // Two barrels: idle with a load in, already fermenting — both echo arms.
        var held = new List<Stack>
        {
            Of(catalog, 5, Potato, 1, BarrelId),
        };
        Mix mix = Mix.None.Add(held[0], held[0].Count);
        var barrels = new List<Barrel>
        {
            new Barrel(BarrelId, "Barrel", BarrelState.Idle, false, 0, 0, 0, 0, held),
            new Barrel(701, "Cellar Barrel", BarrelState.Brewing, false, 202, 3, 10, 30,
                Array.Empty<Stack>()),
        };

        var cellar = new Cellar(
            Role, rules, catalog, spares, barrels, BarrelId, mix, true);

        var extras = new BrewExtras(new HashSet<long> { 701 }, true);

        // One plan per tier, over the spares and what the barrel holds.
        var available = new List<Stack>(spares);
        available.AddRange(held);
        int plans = 0;
        // Tiers run 0, 1 and 2, and only non-null plans count, so plans ends between 0 and 3.
        for (int tier = 0; tier < 3; tier++)
        {
            if (Planner.For(rules, available, tier, isSpoilingFirst: true, canSplit: true) is not null)
                plans++;
        }

        int nudges = Nudges.For(
            rules, mix, held, spares, isSpoilingFirst: true, canSplit: true).Count;

        // Both feed paths.
        var sent = new List<string>();
        string catalogJson = "";
        var feed = new StateFeed(
            sendCatalog: json =>
            {
                sent.Add(json);
                catalogJson = json;
                return true;
            },
            sendState: _ => { sent.Add(""); return true; });

        // The same cellar goes twice, then a copy with CanSplit and IsSpoilingFirst off, then
        // null.
        feed.Send(cellar, extras);
        feed.Send(cellar, extras);
        feed.Send(cellar with { CanSplit = false }, extras with { IsSpoilingFirst = false });
        feed.Send(null, extras); // leaving the menu

        StatePrint.OfHeld(spares, Role, barrels[0]);

        var memo = new StackMemo();
        memo.BeginSweep();
        memo.Keep(Berry, 0, 0, spares[0]);
        memo.EndSweep();
        memo.BeginSweep();
        // kept is 1 only when the second sweep's Find returns something for the stack the first
        // sweep kept.
        int kept = memo.Find(spares[0].InstanceId, Berry, 0, 0,
            spares[0].Count, spares[0].OwnerId, spares[0].Place, spares[0].HoursLeft) is null ? 0 : 1;
        memo.EndSweep();

        bool hasCommand = PageCommand.Parse("slmod|brewinghub|load|2") is PageCommand.Load;

        return new WarmUpResult(plans, nudges, CountFoods(catalogJson), sent.Count, kept, hasCommand);
    }

    private static Stack Of(Catalog catalog, long instance, int item, int count,
        long owner, double? hours = null)
    {
        Ingredient food = catalog.Ingredients[item];
        // Satiety and mood come from the catalog entry, so each stack carries its food's numbers.
        return new Stack(instance, item, count, owner, owner == Role ? "Bag" : "Chest",
            hours, food.Sat, food.Mood);
    }

    /// <summary>A catalog by hand: three foods, three drinks and five names.</summary>
    private static Catalog MadeUpCatalog()
    {
        // Potato alone is flagged as a dish, the argument CatalogBuild fills from recipe results;
        // only Berry and Mushroom have LifeHours.
        var ings = new Dictionary<int, Ingredient>
        {
            [Berry] = new Ingredient(Berry, "Berry", "Res/Icon/berry.png", 10, 6, false, LifeHours: 72),
            [Mushroom] = new Ingredient(Mushroom, "Mushroom", null, 10, 2, false, LifeHours: 48),
            [Potato] = new Ingredient(Potato, "Potato", null, 20, -4, true, LifeHours: null),
        };
        // Only Beer has a use and a nonzero ask count, so one drink takes the uses path.
        var drinks = new Drink[]
        {
            new(0, 201, "Ale", null, "Thin and sour.", Array.Empty<Use>(), 0),
            new(1, 202, "Beer", null, "A fair drink.",
                new[] { new Use(301, new[] { 302 }) }, 2),
            new(2, 203, "Wine", "Res/Icon/wine.png", "Strong and sweet.", Array.Empty<Use>(), 0),
        };
        var named = new Dictionary<int, (string, string?)>
        {
            [201] = ("Ale", null),
            [202] = ("Beer", null),
            [203] = ("Wine", null),
            [301] = ("Punch", null),
            [302] = ("Sugar", null),
        };
        return new Catalog(ings, drinks, named);
    }

    /// <summary>
    /// The number of foods in the last JSON the feed sent, or 0 when nothing was sent.
    /// </summary>
    private static int CountFoods(string catalogJson)
    {
        // Empty means send never ran; otherwise the JSON needs an ings array at its root.
        if (catalogJson.Length == 0) return 0;
        using var document = JsonDocument.Parse(catalogJson);
        var ings = document.RootElement.GetProperty("ings");
        return ings.GetArrayLength();
    }
}

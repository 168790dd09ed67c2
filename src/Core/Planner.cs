/*
 * Plans a brew greedily. Usable stacks are sorted once, then one chunk is added per step, taken
 * from the earliest stack whose chunk keeps the mix in the wanted tier. This goes on until the
 * cellar is full, the steps run out or nothing fits. The finished mix is measured again, and only
 * a startable brew of exactly that tier becomes a plan listing the units drawn from each stack.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrewingHub.Core;

/// A read of one existing stack: how many of its items the cellar should brew.
/// Units, not counts, so whole stacks and single items meet on one scale.
public sealed record Take(Stack Stack, int Units);

public sealed record Plan(int Tier, IReadOnlyList<Take> Takes, Brew Brew)
{
    public int Units => Takes.Sum(take => take.Units);
}

public static class Planner
{
    /// A cap on the number of adding steps, each of which puts in at least
    /// one unit, and how far past a bottle a mix may go before it is refused.
    private const int MaxSteps = 400;
    /// <summary>
    /// Example: with PerBottle 20 a mix may pass Capacity by at most 12 Sat, so at Capacity 100 a
    /// mix of 112 fits and 113 is refused.
    /// </summary>
    private const double MostOvershoot = 0.60;

    /// What to brew out of the stock on hand, best first, one stack at a time.
    ///
    /// Only stacks whose satiety still counts, spoiled ones are wasted: a brew
    /// under-charged looks right and comes out worse, so it is never planned.
    /// Spoiling-first stacks are tried first, or last when the rule is to keep
    /// them; among those, what closes the most of a bottle goes first. With
    /// splitting allowed one unit goes in at a time, otherwise each stack goes
    /// in whole.
    public static Plan? For(Rules rules, IEnumerable<Stack> pool, int tier, bool isSpoilingFirst, bool canSplit)
    {
        List<Stack> order = InOrder(pool.Where(stack => !stack.IsSpoiled && stack.Sat > 0 && stack.Count > 0), isSpoilingFirst).ToList();
        // Indexed like order: left counts what each stack still has, and taken counts what the
        // plan has used of it.
        int[] left = new int[order.Count];
        int[] taken = new int[order.Count];
        Mix mix = Mix.None;

        for (int i = 0; i < order.Count; i++) left[i] = order[i].Count;

        for (int step = 0; step < MaxSteps && mix.Sat < rules.Capacity; step++)
        {
            int pick = FirstFitting(rules, mix, order, left, tier, canSplit, isFirstBottle: false);
            // When no chunk lands in the tier, a chunk that keeps the mix under one bottle's Sat
            // is accepted instead; a mix that meets neither test ends the loop.
            if (pick < 0) pick = FirstFitting(rules, mix, order, left, tier, canSplit, isFirstBottle: true);
            if (pick < 0) break;

            int chunk = Chunk(order[pick], left[pick], canSplit);
            mix = mix.Add(order[pick], chunk);
            left[pick] -= chunk;
            taken[pick] += chunk;
        }

        Brew brew = BrewMath.Of(rules, mix);
        // The greedy loop can stop early or short of the tier, so the result is refused unless it
        // starts and matches the tier.
        if (!brew.CanStart || brew.Tier != tier) return null;

        List<Take> takes = new();
        for (int i = 0; i < order.Count; i++)
            if (taken[i] > 0) takes.Add(new Take(order[i], taken[i]));
        return new Plan(tier, takes, brew);
    }

    /// The first stack left in `left` that can go in next, or -1.
    private static int FirstFitting(Rules rules, Mix mix, List<Stack> order, int[] left, int tier, bool canSplit, bool isFirstBottle)
    {
        for (int i = 0; i < order.Count; i++)
        {
            if (left[i] <= 0) continue;
            // Stacks are scanned in planning order, so the first one that fits wins even if a
            // later one would fit better.
            if (Fits(rules, mix, order[i], Chunk(order[i], left[i], canSplit), tier, isFirstBottle)) return i;
        }
        return -1;
    }

    /// Spoiling-first stacks before the rest, or the rest before them, and
    /// ties broken by how much of a bottle each closes. A stack with no spoil
    /// counts as the longest-lasting.
    public static IEnumerable<Stack> InOrder(IEnumerable<Stack> stacks, bool isSpoilingFirst) =>
        (isSpoilingFirst
            ? stacks.OrderBy(stack => stack.HoursLeft ?? double.MaxValue)
            : stacks.OrderByDescending(stack => stack.HoursLeft ?? double.MaxValue))
        .ThenByDescending(stack => stack.Sat);

    /// How much of one stack the next step puts in: a single unit when
    /// splitting is allowed, otherwise all that is left of it.
    public static int Chunk(Stack stack, int left, bool canSplit) => canSplit ? 1 : left;

    /// Whether one more chunk of this stack still lands in the bottle's tier,
    /// over-shoots too far, or, for the first bottle, still leaves it short.
    private static bool Fits(Rules rules, Mix mix, Stack stack, int chunk, int tier, bool isFirstBottle)
    {
        Mix next = mix.Add(stack, chunk);
        // Overshoot is measured past the whole cellar's capacity, not past the current bottle.
        if (next.Sat - rules.Capacity > rules.PerBottle * MostOvershoot) return false;
        // In the fallback the tier is not checked at all, only that the mix stays below one
        // bottle's Sat.
        return isFirstBottle ? next.Sat < rules.PerBottle : BrewMath.TierOf(rules, next) == tier;
    }
}

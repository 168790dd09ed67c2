/*
 * Suggests at most three single-chunk changes to a mix: adding a usable stack from stock, or
 * removing a stack from the cellar's contents. Each change is judged by measuring the brew again
 * and kept only when it beats the current one. The kept changes are ranked by score, and only one
 * survives per kind and item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrewingHub.Core;

public enum NudgeKind { Add, Remove }

/// One change that makes a poor mix better for this cellar right now, shown as
/// a ghost item rather than answered in words. Nothing ever moves on its own.
public sealed record Nudge(NudgeKind Kind, Stack Stack, int Units, Brew Next, double Score);

public static class Nudges
{
    const int MaxShown = 3;

    /// What to try adding to, or taking out of, a bottle whose mix does not
    /// yet meet what this cellar reads as that tier. An empty list means the
    /// mix is fine as it stands, or none of the reachable changes improves it.
    public static IReadOnlyList<Nudge> For(Rules rules, Mix mix, IEnumerable<Stack> contents, IEnumerable<Stack> stock, bool isSpoilingFirst, bool canSplit)
    {
        if (mix.Count <= 0) return Array.Empty<Nudge>();
        Brew now = BrewMath.Of(rules, mix);
        List<Nudge> found = new();

        // Adding: the same candidates the planner uses, one chunk at a time,
        // kept when a chunk alone raises the tier, or yields more bottles at
        // the same tier.
        foreach (Stack stack in Planner.InOrder(stock.Where(stack => !stack.IsSpoiled && stack.Sat > 0 && stack.Count > 0), isSpoilingFirst))
        {
            int units = Planner.Chunk(stack, stack.Count, canSplit);
            Brew next = BrewMath.Of(rules, mix.Add(stack, units));
            // Tier raises outrank bottle gains: adding that reaches tier 2 scores 102, while a
            // same-tier gain to 3 bottles with 40 wasted scores 50 + 3 - 0.4 = 52.6.
            if (next.Tier > now.Tier) found.Add(new Nudge(NudgeKind.Add, stack, units, next, 100 + next.Tier));
            else if (next.Tier == now.Tier && next.Bottles > now.Bottles) found.Add(new Nudge(NudgeKind.Add, stack, units, next, 50 + next.Bottles - next.Wasted / 100.0));
        }

        // Removing: taking one chunk of a stack out, kept when the brew can
        // still start and its tier goes up.
        foreach (Stack stack in contents.Where(stack => stack.Count > 0))
        {
            int units = Planner.Chunk(stack, stack.Count, canSplit);
            Brew next = BrewMath.Of(rules, mix.Add(stack, -units));
            // A removal that leaves the brew unable to start is never offered, whatever its tier
            // reads.
            if (!next.CanStart) continue;
            // A removal reaching tier 2 scores 92, so it ranks below an addition reaching the same
            // tier.
            if (next.Tier > now.Tier) found.Add(new Nudge(NudgeKind.Remove, stack, units, next, 90 + next.Tier));
        }

        return found
            .OrderByDescending(nudge => nudge.Score)
            .GroupBy(nudge => (nudge.Kind, nudge.Stack.ItemId))
            .Select(group => group.First())
            .Take(MaxShown)
            .ToList();
    }
}

/*
 * Nudges.For: nothing for an empty mix, tier raises ranked above bottle gains, no removal that
 * stops the brew from starting, and the cap of three, one per kind and item.
 */
using System.Linq;
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class NudgesTests
{
    private static readonly Rules _rules = new(Low: 1, High: 2, PerBottle: 10, MaxBottles: 3,
        MinSatiety: 10, HourBase: 24, HourPerSatiety: 0.5, HourMax: 72, SpeedCut: 0);

    private static Stack Of(long id, int itemId, double sat, double mood) =>
        new(id, itemId, 1, 1, "bag", null, sat, mood);

    private static Mix MixOf(params Stack[] stacks) =>
        stacks.Aggregate(Mix.None, (mix, stack) => mix.Add(stack, stack.Count));

    /// <summary>An empty mix gets no nudges even with useful stock.</summary>
    [Fact]
    public void For_EmptyMix()
    {
        Assert.Empty(Nudges.For(_rules, Mix.None, new Stack[0], new[] { Of(1, 1, 1, 30) }, true, false));
    }

    /// <summary>An add that raises the tier outranks one that only adds a bottle.</summary>
    [Fact]
    public void For_TierRaiseBeatsBottleGain()
    {
        Stack inside = Of(1, 1, 10, 15), gain = Of(2, 2, 10, 15), raise = Of(3, 3, 1, 10);

        var nudges = Nudges.For(_rules, MixOf(inside), new[] { inside }, new[] { gain, raise }, true, false);

        Assert.Equal(new[] { raise, gain }, nudges.Select(n => n.Stack));
        Assert.True(nudges[0].Score > nudges[1].Score);
        Assert.Equal(2, nudges[1].Next.Bottles);
    }

    /// <summary>A removal that raises the tier is offered only while the brew can still start.</summary>
    [Fact]
    public void For_RemovalMustStillStart()
    {
        Stack good = Of(1, 1, 5, 15), poor = Of(2, 2, 10, 5);
        Stack[] contents = { good, poor };

        Assert.Empty(Nudges.For(_rules, MixOf(contents), contents, new Stack[0], true, false));
        var easy = Nudges.For(_rules with { MinSatiety = 5 }, MixOf(contents), contents, new Stack[0], true, false);
        Nudge removal = Assert.Single(easy);
        Assert.Equal(NudgeKind.Remove, removal.Kind);
        Assert.Same(poor, removal.Stack);
    }

    /// <summary>At most three nudges, and two stacks of one item give one nudge.</summary>
    [Fact]
    public void For_AtMostThreeOnePerItem()
    {
        Stack inside = Of(1, 1, 10, 5);
        Stack[] stock = { Of(2, 7, 1, 30), Of(3, 7, 1, 30), Of(4, 8, 1, 30), Of(5, 9, 1, 10), Of(6, 10, 1, 10) };

        var nudges = Nudges.For(_rules, MixOf(inside), new[] { inside }, stock, true, false);

        Assert.Equal(3, nudges.Count);
        Assert.Equal(3, nudges.Select(n => n.Stack.ItemId).Distinct().Count());
        Assert.Equal(new[] { 7, 8 }, nudges.Take(2).Select(n => n.Stack.ItemId).OrderBy(i => i));
    }
}

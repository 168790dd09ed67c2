/*
 * Planner.For: the wanted tier only, stack order, whole stacks against single units, the
 * overshoot limit, and the stacks it must leave alone. One bottle is 10 satiety, three fit.
 */
using System.Linq;
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class PlannerTests
{
    private static readonly Rules _rules = new(Low: 1, High: 2, PerBottle: 10, MaxBottles: 3,
        MinSatiety: 10, HourBase: 24, HourPerSatiety: 0.5, HourMax: 72, SpeedCut: 0);

    private static Stack Of(long id, int count, double sat, double mood, double? hoursLeft = null) =>
        new(id, (int)id, count, 1, "bag", hoursLeft, sat, mood);

    /// <summary>A startable mix of another tier is no plan, nor one that cannot start; richer stacks are passed over.</summary>
    [Fact]
    public void For_OnlyExactTierThatStarts()
    {
        Stack[] pool = { Of(1, 1, 5, 15) };
        Rules easy = _rules with { MinSatiety = 5 };

        Plan? plan = Planner.For(easy, pool, 2, true, false);
        Assert.NotNull(plan);
        Assert.Equal(2, plan.Brew.Tier);
        Assert.Null(Planner.For(easy, pool, 1, true, false));
        Assert.Null(Planner.For(_rules, pool, 2, true, false));

        Stack rich = Of(2, 1, 10, 30, 1), plain = Of(3, 1, 10, 15);
        Assert.Equal(plain, Assert.Single(Planner.For(_rules, new[] { rich, plain }, 1, true, false)!.Takes).Stack);
    }

    /// <summary>Spoiling-first takes the soonest to spoil, freshest-first the never-spoiling; ties go to more satiety.</summary>
    [Fact]
    public void For_Order()
    {
        Stack fresh = Of(1, 1, 15, 22.5, 100), soon = Of(2, 1, 15, 22.5, 5), never = Of(3, 1, 15, 22.5);
        Stack[] pool = { fresh, soon, never };

        Assert.Equal(new[] { soon, fresh }, Planner.For(_rules, pool, 1, true, false)!.Takes.Select(t => t.Stack));
        Assert.Equal(new[] { never, fresh }, Planner.For(_rules, pool, 1, false, false)!.Takes.Select(t => t.Stack));

        Stack small = Of(4, 1, 2, 3, 5), big = Of(5, 1, 8, 12, 5);
        Assert.Equal(new[] { big, small }, Planner.InOrder(new[] { small, big }, true));
    }

    /// <summary>Without splitting a stack goes in whole or not at all; with it, one unit at a time.</summary>
    [Fact]
    public void For_WholeStacksOrUnits()
    {
        Stack[] pool = { Of(1, 10, 4, 6) };

        Assert.Null(Planner.For(_rules, pool, 1, true, false));
        Plan? plan = Planner.For(_rules, pool, 1, true, true);
        Assert.NotNull(plan);
        Assert.Equal(8, plan.Units);
        Assert.Equal(32, plan.Brew.Sat, 9);
    }

    /// <summary>A mix may pass Capacity by 0.6 of a bottle and no more.</summary>
    [Fact]
    public void For_OvershootLimit()
    {
        Plan? plan = Planner.For(_rules, new[] { Of(1, 1, 36, 54) }, 1, true, false);
        Assert.NotNull(plan);
        Assert.Equal(6, plan.Brew.Wasted, 9);
        Assert.Null(Planner.For(_rules, new[] { Of(1, 1, 36.5, 54) }, 1, true, false));
    }

    /// <summary>Spoiled and zero-satiety stacks are never taken.</summary>
    [Fact]
    public void For_SkipsSpoiledAndEmpty()
    {
        Stack spoiled = Of(1, 1, 10, 15, 0), zero = Of(2, 1, 0, 0, 1), good = Of(3, 1, 10, 15);

        Plan? plan = Planner.For(_rules, new[] { spoiled, zero, good }, 1, true, false);
        Assert.NotNull(plan);
        Assert.Equal(good, Assert.Single(plan.Takes).Stack);
    }
}

/*
 * BrewMath: quality bands, bottles, start, hours, waste and the search helpers, on small rules
 * where one bottle is 10 satiety and a barrel holds five.
 */
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class BrewMathTests
{
    private static readonly Rules _rules = new(Low: 1, High: 2, PerBottle: 10, MaxBottles: 5,
        MinSatiety: 10, HourBase: 24, HourPerSatiety: 0.5, HourMax: 72, SpeedCut: 0);

    /// <summary>A quality exactly at a line falls in the higher band.</summary>
    [Fact]
    public void TierOf_LineBelongsToHigherBand()
    {
        Assert.Equal(0, BrewMath.TierOf(_rules, 0.999));
        Assert.Equal(1, BrewMath.TierOf(_rules, 1.0));
        Assert.Equal(1, BrewMath.TierOf(_rules, 1.999));
        Assert.Equal(2, BrewMath.TierOf(_rules, 2.0));
        Assert.Equal(2, BrewMath.TierOf(_rules, new Mix(10, 20, 1)));
    }

    /// <summary>Bottles floor the satiety, are at least one, capped, and zero for an empty mix.</summary>
    [Fact]
    public void Of_Bottles()
    {
        Assert.Equal(2, BrewMath.Of(_rules, new Mix(29.9, 0, 3)).Bottles);
        Assert.Equal(1, BrewMath.Of(_rules, new Mix(4, 0, 1)).Bottles);
        Assert.Equal(5, BrewMath.Of(_rules, new Mix(999, 0, 9)).Bottles);
        Assert.Equal(0, BrewMath.Of(_rules, Mix.None).Bottles);
    }

    /// <summary>A brew starts from MinSatiety on, and never with no stacks in it.</summary>
    [Fact]
    public void Of_CanStart()
    {
        Assert.False(BrewMath.Of(_rules, new Mix(9.99, 0, 1)).CanStart);
        Assert.True(BrewMath.Of(_rules, new Mix(10, 0, 1)).CanStart);
        Assert.False(BrewMath.Of(_rules, new Mix(10, 0, 0)).CanStart);
    }

    /// <summary>Hours: base plus per satiety, capped, cut, floored at 0.1, rounded to even, at least 1.</summary>
    [Fact]
    public void Hours()
    {
        Assert.Equal(44, BrewMath.Hours(_rules, 40));
        Assert.Equal(24, BrewMath.Hours(_rules, -10));
        Assert.Equal(72, BrewMath.Hours(_rules, 500));
        Assert.Equal(33, BrewMath.Hours(_rules with { SpeedCut = 0.25 }, 40));
        Assert.Equal(4, BrewMath.Hours(_rules with { SpeedCut = 0.95 }, 40));
        Assert.Equal(32, BrewMath.Hours(_rules, 17));
        Assert.Equal(34, BrewMath.Hours(_rules, 19));
        Assert.Equal(1, BrewMath.Hours(_rules with { HourBase = 0.4, HourPerSatiety = 0 }, 0));
    }

    /// <summary>Waste is satiety past the bottles, none when it cannot start; NextBottle is the gap, none at the cap.</summary>
    [Fact]
    public void Of_WastedAndNextBottle()
    {
        Brew brew = BrewMath.Of(_rules, new Mix(27, 0, 3));
        Assert.Equal(7, brew.Wasted, 9);
        Assert.Equal(3, brew.NextBottle, 9);

        Assert.Equal(0, BrewMath.Of(_rules with { MinSatiety = 30 }, new Mix(27, 0, 3)).Wasted);

        Brew full = BrewMath.Of(_rules, new Mix(56, 0, 6));
        Assert.Equal(6, full.Wasted, 9);
        Assert.Equal(0, full.NextBottle);
    }

    /// <summary>PerBottle rounds up, is at least one, and zero for no satiety.</summary>
    [Fact]
    public void PerBottle()
    {
        Assert.Equal(4, BrewMath.PerBottle(_rules, 3));
        Assert.Equal(4, BrewMath.PerBottle(_rules, 2.5));
        Assert.Equal(1, BrewMath.PerBottle(_rules, 1e12));
        Assert.Equal(0, BrewMath.PerBottle(_rules, 0));
    }

    /// <summary>ToReach finds the fewest stacks for a band or null; KeepsTop counts stacks kept in band 2, at most nine.</summary>
    [Fact]
    public void ToReachAndKeepsTop()
    {
        var plain = new Mix(10, 0, 1);
        Assert.Equal(3, BrewMath.ToReach(_rules, plain, 1, 5, 1));
        Assert.Null(BrewMath.ToReach(_rules, plain, 1, 0, 1));

        var top = new Mix(10, 30, 1);
        Assert.Equal(5, BrewMath.KeepsTop(_rules, top, 1, 0));
        Assert.Equal(9, BrewMath.KeepsTop(_rules, top, 1, 5));
        Assert.Equal(0, BrewMath.KeepsTop(_rules, plain, 1, 0));
    }
}

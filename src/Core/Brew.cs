/*
 * Keeps a barrel mix as running totals of satiety, mood and stack count, and sizes it with the
 * numbers in Rules. Quality is mood per point of satiety and picks one of three bands, while
 * bottles, hours, waste and the gap to the next bottle come from the satiety total. The search
 * helpers add trial stacks one count at a time and check the band again.
 */
using System;

namespace BrewingHub.Core;

/// <summary>Running totals of what is in the stack panel.</summary>
public readonly record struct Mix(double Sat, double Mood, int Count)
{
    /// <summary>An empty mix.</summary>
    public static readonly Mix None = new(0, 0, 0);

    /// <summary>
    /// Each per-stack value counts n times: 3 stacks of satiety 4 and mood 6 add 12, 18 and 3.
    /// </summary>
    public Mix Add(double sat, double mood, int n) => new(Sat + sat * n, Mood + mood * n, Count + n);
    public Mix Add(Stack stack, int n) => Add(stack.Sat, stack.Mood, n);
}

/// <summary>What a mix makes, worked out the same way the game sizes a barrel.</summary>
public sealed record Brew(
    double Sat, double Mood,
    /// <summary>Mood per point of satiety.</summary>
    double Quality,
    /// <summary>Which of the quality bands the quality falls in.</summary>
    int Tier,
    /// <summary>Bottles the barrel would hold; zero for an empty one.</summary>
    int Bottles,
    /// <summary>Enough satiety for a barrel at all.</summary>
    bool CanStart,
    /// <summary>How long the barrel takes to become a bottle.</summary>
    int Hours,
    /// <summary>
    /// Satiety above what the barrel's own bottles hold; zero when the barrel cannot start.
    /// </summary>
    double Wasted,
    /// <summary>Satiety still needed for one more bottle; zero once the barrel is at its cap.</summary>
    double NextBottle,
    /// <summary>How many stacks are in the panel.</summary>
    int Count);

/// <summary>
/// Sizes a mix the way the game does when making a barrel.
/// </summary>
public static class BrewMath
{
    /// <summary>
    /// The slowest a barrel can drag on — the speed cut floors here.
    /// </summary>
    private const double SlowestSpeedFactor = 0.1;

    /// <summary>
    /// A quality exactly at Low or High falls in the higher band.
    /// </summary>
    public static int TierOf(Rules rules, double quality) =>
        quality < rules.Low ? 0 : quality < rules.High ? 1 : 2;

    public static int TierOf(Rules rules, Mix mix) =>
        TierOf(rules, mix.Sat > 0 ? mix.Mood / mix.Sat : 0);

    /// <summary>The brew a mix would make.</summary>
    public static Brew Of(Rules rules, Mix mix)
    {
        var quality = mix.Sat > 0 ? mix.Mood / mix.Sat : 0;
        // With PerBottle 10 and MaxBottles 5, satiety 27 gives 2 bottles and satiety 4 still gives
        // 1.
        var bottles = Math.Min(rules.MaxBottles, Math.Max(1, (int)(mix.Sat / rules.PerBottle)));
        var canStart = mix.Count > 0 && mix.Sat >= rules.MinSatiety;
        var capacity = bottles * rules.PerBottle;
        // For satiety 27 and PerBottle 10, capacity is 20, waste 7 and NextBottle 20 + 10 - 27 =
        // 3; an empty mix reports 0 bottles.
        return new Brew(mix.Sat, mix.Mood, quality, TierOf(rules, quality), mix.Count > 0 ? bottles : 0, canStart,
            Hours(rules, mix.Sat),
            canStart ? Math.Max(0, mix.Sat - capacity) : 0,
            NextBottle: bottles < rules.MaxBottles ? capacity + rules.PerBottle - mix.Sat : 0,
            mix.Count);
    }

    /// <summary>
    /// How many hours a barrel takes: a base plus hours per point of satiety, capped, cut by the
    /// speed cut and rounded to a whole number at the end.
    /// </summary>
    public static int Hours(Rules rules, double sat)
    {
        // With base 24, 0.5 per point and max 72, satiety 40 gives 44 hours.
        var hours = Math.Min(Math.Max(rules.HourBase + rules.HourPerSatiety * sat, rules.HourBase), rules.HourMax);
        // A cut of 0.25 turns 44 into 33; a cut of 0.95 is floored to a factor of 0.1.
        if (rules.SpeedCut > 0) hours *= Math.Max(SlowestSpeedFactor, 1 - rules.SpeedCut);
        // Midpoints round to even, so 32.5 becomes 32, and the result is never below one hour.
        return (int)Math.Round(Math.Max(1, hours), MidpointRounding.ToEven);
    }

    /// <summary>
    /// How many stacks of the given satiety it takes to fill one bottle.
    /// </summary>
    public static int PerBottle(Rules rules, double sat) =>
        sat <= 0 ? 0 : Math.Max(1, (int)Math.Ceiling(rules.PerBottle / sat - 1e-9));

    /// <summary>
    /// The fewest whole stacks of the given one that puts a mix in a band, up to a point.
    /// </summary>
    public static int? ToReach(Rules rules, Mix mix, double sat, double mood, int tier)
    {
        // Returns the first count from one to twenty that reaches the band, or null.
        for (var n = 1; n <= 20; n++)
            if (TierOf(rules, mix.Add(sat, mood, n)) >= tier) return n;
        return null;
    }

    /// <summary>
    /// How many of the given stack a mix can hold on to: while one more would still put it in the
    /// top band.
    /// </summary>
    public static int KeepsTop(Rules rules, Mix mix, double sat, double mood)
    {
        // Stops at nine or at the first added stack that leaves band 2.
        var n = 0;
        while (n < 9 && TierOf(rules, mix.Add(sat, mood, n + 1)) == 2) n++;
        return n;
    }
}

/// <summary>What a pass of doing nothing found out about the screen.</summary>
public sealed record Collected(
    int Bottles,
    /// <summary>
    /// Why the screen has nothing to finish with, or null when there is no known reason.
    /// </summary>
    string? Blocked);

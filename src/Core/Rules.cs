/*
 * Holds the hub's tunable figures as an immutable record, with Shipped as the default set.
 */
namespace BrewingHub.Core;

/// <summary>
/// The rules the hub enforces. Every figure is configurable — nothing here is
/// hard-coded policy; the shipping values are only the defaults.
/// </summary>
public sealed record Rules(
    double Low,
    double High,
    double PerBottle,
    int MaxBottles,
    double MinSatiety,
    double HourBase,
    double HourPerSatiety,
    double HourMax,
    double SpeedCut)
{
    /// <summary>
    /// With these values Capacity is 9 × 25 = 225, and a with expression changes any single figure.
    /// </summary>
    public static readonly Rules Shipped = new(
        Low: 0,
        High: 0.5,
        PerBottle: 25,
        MaxBottles: 9,
        MinSatiety: 25,
        HourBase: 24,
        HourPerSatiety: 0.48,
        HourMax: 168,
        SpeedCut: 0);

    /// <summary>The ceiling the mix allows: MaxBottles × PerBottle.</summary>
    public double Capacity => MaxBottles * PerBottle;
}

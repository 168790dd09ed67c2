/*
 * Tracks the time and game hour of the last full read so callers can ask whether another is due,
 * by default every 3 seconds.
 */
namespace BrewingHub.Core;

/// <summary>
/// When the full read is due, as a clock — kept apart from the read itself.
/// </summary>
public sealed class FullReadClock
{
    private readonly double _everySeconds;
    private double? _readAt;
    private int _readHour;


    public FullReadClock(double everySeconds = 3)
    {
        _everySeconds = everySeconds;
    }

    /// <summary>
    /// Whether a full read is due at <paramref name="now"/>: always after the hour
    /// changed, otherwise once the interval since the last read has passed.
    /// </summary>
    public bool IsDue(double now, int hour)
    {
        // With a read at 10.0 in hour 5, now 12.0 in hour 5 is not due and 13.0 is; hour 6, or now
        // 9.0, is due at once.
        if (_readAt is double readAt && hour == _readHour && !(now < readAt))
            return now - readAt >= _everySeconds;
        return true; // nothing read yet, the hour moved, or the time went back
    }

    /// <summary>
    /// Records the time and the hour of a read.
    /// </summary>
    public void Read(double now, int hour)
    {
        _readAt = now;
        _readHour = hour;
    }

    /// <summary>
    /// Clears the record, so the next check is due at once.
    /// </summary>
    public void Forget()
    {
        _readAt = null;
    }
}

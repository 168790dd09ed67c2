/*
 * The game as BrewRun sees it: one read of the cellar, and the few calls that change it. Moves
 * answer what really moved, so a caller can say what happened rather than what was asked.
 */
namespace BrewingHub.Core;

/// <summary>
/// The barrels, stock and moves that the brewing actions work through.
/// </summary>
public interface IBrewGame
{
    /// <summary>A full read of the cellar, or why there is none.</summary>
    BrewRead Read();

    /// <summary>Moves up to <paramref name="units"/> units of a stack and returns how many moved.</summary>
    int MoveUnits(long instanceId, long fromOwnerId, long toOwnerId, int units);

    /// <summary>Moves a whole stack; false when the game refused.</summary>
    bool MoveStack(long instanceId, long fromOwnerId, long toOwnerId);

    /// <summary>Tells the game a barrel's contents or state changed.</summary>
    void Changed(long furnitureId);

    /// <summary>Takes a finished barrel's bottles to the player.</summary>
    Collected Collect(long furnitureId);

    /// <summary>Starts a filled barrel; false when the game did not.</summary>
    bool Start(long furnitureId);
}

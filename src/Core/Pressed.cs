/*
 * Carries whether a dashboard action finished, plus a message to report.
 */
namespace BrewingHub.Core;

public sealed record Pressed(bool IsDone, string Message);

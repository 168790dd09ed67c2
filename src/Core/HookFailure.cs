/*
 * Tells whether a message starts with the exact, case-sensitive prefix a failed patch hook
 * reports.
 */
namespace BrewingHub.Core;

/// <summary>
/// Recognises the message of a boot-time patch that failed to hook its target.
/// </summary>
public static class HookFailure
{
    public const string Prefix = "could not hook";

    public static bool Is(string message) =>
        message.StartsWith(Prefix, StringComparison.Ordinal);
}

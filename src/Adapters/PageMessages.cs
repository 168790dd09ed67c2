/*
 * Patches the game method that receives the brewing page's messages, takes the ones that are
 * ours, parses them and queues them for the frame thread; the page may post from another thread.
 * Other messages go on to the game untouched.
 */
using System.Collections.Concurrent;
using BrewingHub.Core;
using GameCore.HotUpdate.ReduxUI;
using HarmonyLib;

namespace BrewingHub.Adapters;

/// <summary>
/// What the page asked for, waiting for the next frame.
/// </summary>
internal static class PageMessages
{
    /// <summary>Commands parsed on the page's thread, taken on the frame thread.</summary>
    private static readonly ConcurrentQueue<PageCommand> Queue = new();
    /// <summary>The plug-in's log, for messages that do not parse.</summary>
    private static Action<string> _log = _ => { };

    /// <summary>Hooks the page's message method; a failure is logged as a hook failure.</summary>
    public static void Apply(Harmony harmony, Action<string> log)
    {
        _log = log;
        try
        {
            var target = AccessTools.Method(typeof(WebUI_Brew), nameof(WebUI_Brew.OnWebMessage))
                ?? throw new MissingMethodException(nameof(WebUI_Brew), nameof(WebUI_Brew.OnWebMessage));
            harmony.Patch(target, prefix: new HarmonyMethod(typeof(PageMessages), nameof(Prefix)));
        }
        catch (Exception ex)
        {
            log($"{HookFailure.Prefix} the brewing page's messages: {ex.Message}");
        }
    }

    /// <summary>The next command the page sent, in the order it was sent.</summary>
    public static bool TryTake(out PageCommand command) => Queue.TryDequeue(out command!);

    /// <summary>Keeps our messages from the game; one that does not parse is logged and dropped.</summary>
    private static bool Prefix(string message)
    {
        if (!PageCommand.IsOurs(message)) return true;
        if (PageCommand.Parse(message) is { } command) Queue.Enqueue(command);
        else _log($"page sent a message that is not understood: {message}");
        return false;
    }
}

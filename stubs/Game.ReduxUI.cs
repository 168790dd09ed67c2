/*
 * Stand-in for the game's screens (GameCore.HotUpdate.ReduxUI): the UI system that knows which
 * screen is open, the brewing screen with its web page and its state, and the bag refresh action.
 * The web page records nothing itself: each script run on it is handed to whoever listens (a host
 * prints it), and each message the page posts goes to the screen's OnWebMessage.
 */
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate.ReduxUI;

/// <summary>The screens and their states.</summary>
public sealed class ReduxUISystem : Il2CppObjectBase
{
    private readonly Dictionary<Type, (Il2CppObjectBase Ui, object State)> _screens = new();
    private readonly HashSet<Type> _open = new();

    public bool IsUIActive(Il2CppSystem.Type type) => _open.Contains(type.Managed);

    public object? GetStateByUI(Il2CppSystem.Type type) => _screens.TryGetValue(type.Managed, out var screen) ? screen.State : null;

    /// <summary>A screen once it has been made, open or not.</summary>
    public Il2CppObjectBase? GetUI(Il2CppSystem.Type type) => _screens.TryGetValue(type.Managed, out var screen) ? screen.Ui : null;

    /// <summary>Opens the brewing screen on a barrel; its web page loads afresh.</summary>
    internal WebUI_Brew OpenBrew(long furnitureId)
    {
        if (!_screens.TryGetValue(typeof(WebUI_Brew), out var screen))
            _screens[typeof(WebUI_Brew)] = screen = (new WebUI_Brew(), new State_Web_Brew());
        ((State_Web_Brew)screen.State).CurrentFurnitureId = furnitureId;
        var page = (WebUI_Brew)screen.Ui;
        page.PageLoadId++;
        _open.Add(typeof(WebUI_Brew));
        return page;
    }

    internal void Close(Type type) => _open.Remove(type);
}

/// <summary>The brewing screen's state: the barrel it shows.</summary>
public sealed class State_Web_Brew : Il2CppObjectBase
{
    public long CurrentFurnitureId { get; internal set; }
}

/// <summary>The brewing screen, a web page.</summary>
public sealed class WebUI_Brew : Il2CppObjectBase
{
    /// <summary>Raised with every script run on a brewing page.</summary>
    public static event Action<string>? ScriptRun;

    /// <summary>Counts the page's loads; a new load has none of the scripts run on the last.</summary>
    public int PageLoadId { get; internal set; }

    /// <summary>Runs a script on the page.</summary>
    public void ExecuteJs(string script) => ScriptRun?.Invoke(script);

    /// <summary>Receives each message the page posts; the game's own messages are not modelled.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnWebMessage(string message)
    {
    }
}

/// <summary>Asks the brewing screen to show the bag again.</summary>
public static class Ac_Brew_RefreshBag
{
    /// <summary>Asks; the bag on screen is not modelled, so nothing changes.</summary>
    public static void SendAction()
    {
    }
}

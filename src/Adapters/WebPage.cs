/*
 * Puts the brewing page into the game's brewing screen and talks to it: the words in the game's
 * language and the page script (an embedded resource) are run on the screen's web page, then the
 * catalogue, the state and the status line are handed to the script's functions; a page that has
 * lost the script posts noscript instead. A few times a second it checks that the page still holds
 * them (a reopened or reloaded screen, a language switch, a new UI size) and puts back what is
 * missing. Toasts go through ExiledToolkit.
 */
using BrewingHub.Core;
using ExiledToolkit;
using GameCore.HotUpdate;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime;

namespace BrewingHub.Adapters;

/// <summary>
/// The brewing page inside the game's brewing screen.
/// </summary>
internal sealed class WebPage
{
    /// <summary>How often KeepInstalled looks at the page.</summary>
    private const float CheckSeconds = 0.25f;

    private static readonly string PageScript = ReadScript();
    /// <summary>The message that asks the plug-in to install the script again, as a JavaScript literal.</summary>
    private static readonly string NoScript = JsText.Literal(PageCommand.Prefix + "noscript");

    /// <summary>The plug-in's log.</summary>
    private readonly Action<string> _log;
    /// <summary>The page load the script was run on, as the screen's pointer and load count.</summary>
    private (nint Screen, int Load)? _scriptOn;
    /// <summary>The page load and language the words were run on; null makes the next check send them.</summary>
    private (nint Screen, int Load, bool IsChinese)? _wordsOn;
    /// <summary>The UI size last applied to the page.</summary>
    private float _sizeOn;
    /// <summary>When KeepInstalled looks next.</summary>
    private float _nextCheckAt;

    public WebPage(Action<string> log)
    {
        _log = log;
    }

    /// <summary>Runs the words and the page script on the brewing screen's page, when there is one.</summary>
    public void Install()
    {
        if (Screen() is not { } screen) return;
        SendWords(screen);
        screen.ExecuteJs(PageScript);
        _scriptOn = (screen.Pointer, screen.PageLoadId);
        SendSize(screen);
        _log($"page script installed on load {screen.PageLoadId}");
    }

    /// <summary>At most a few times a second, puts back what the page lost.</summary>
    public void KeepInstalled(float now)
    {
        if (now < _nextCheckAt) return;
        _nextCheckAt = now + CheckSeconds;
        if (Screen() is not { } screen) return;
        if (!IsInstalled(screen)) Install();
        else if (_wordsOn != (screen.Pointer, screen.PageLoadId, GameLanguage.IsChinese())) SendWords(screen);
        else if (_sizeOn != OptionalUiSize.Size) SendSize(screen);
    }

    /// <summary>The next check sends the words again.</summary>
    public void ForgetWords() => _wordsOn = null;

    /// <summary>Hands the page BrewView's catalogue; false when the page or its script is not there.</summary>
    public bool Catalog(string json) => Call("catalog", json);

    /// <summary>Hands the page BrewView's state; false when the page or its script is not there.</summary>
    public bool Brew(string json) => Call("brew", json);

    /// <summary>Sets the page's status line.</summary>
    public void Status(string text, ToastKind kind) => Call("status", JsText.Literal(text) + "," + JsText.Literal(kind.ToString()));

    /// <summary>Shows a toast over the game, under the hub's name.</summary>
    public void Toast(string text, ToastKind kind) =>
        ExiledToolkit.Toast.Show(Texts.ToastSource.Pick(GameLanguage.IsChinese()), text, kind);

    /// <summary>Calls one of the script's functions; false when the page or its script is not there.</summary>
    private bool Call(string function, string arguments)
    {
        if (Screen() is not { } screen || !IsInstalled(screen)) return false;
        screen.ExecuteJs(ScriptCall(function, arguments));
        return true;
    }

    /// <summary>Whether the script was run on this load of the page.</summary>
    private bool IsInstalled(WebUI_Brew screen) => _scriptOn == (screen.Pointer, screen.PageLoadId);

    /// <summary>Runs the words in the game's language on the page.</summary>
    private void SendWords(WebUI_Brew screen)
    {
        var isChinese = GameLanguage.IsChinese();
        screen.ExecuteJs(PageWords.Script(isChinese));
        _wordsOn = (screen.Pointer, screen.PageLoadId, isChinese);
    }

    /// <summary>Applies the UI size setting to the page.</summary>
    private void SendSize(WebUI_Brew screen)
    {
        _sizeOn = OptionalUiSize.Size;
        screen.ExecuteJs(ScriptCall("size", FormattableString.Invariant($"{_sizeOn}")));
    }

    /// <summary>A call of one of the script's functions; a page that has lost the script posts noscript instead.</summary>
    private static string ScriptCall(string function, string arguments) =>
        $"window.__slbrewinghub?__slbrewinghub.{function}({arguments}):window.GameWeb.postMessage({NoScript})";

    /// <summary>The brewing screen once the game has made it, open or closed.</summary>
    private static WebUI_Brew? Screen() =>
        GameSingleton.Existing<ReduxUISystem>()?.GetUI(Il2CppType.Of<WebUI_Brew>())?.TryCast<WebUI_Brew>();

    /// <summary>The page script, from the embedded resource.</summary>
    private static string ReadScript()
    {
        using var stream = typeof(WebPage).Assembly.GetManifestResourceStream("BrewingHub.brewing-hub.js")!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}

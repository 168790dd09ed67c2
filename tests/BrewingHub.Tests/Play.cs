/*
 * Plays the joined program for the job tests: a fresh world from the sample file, Brewing Hub
 * loaded through the loader stand-in, frames, and what the page, the toasts and the log received.
 * Tests share the stand-ins' statics, so they run one at a time.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BrewingHub.Adapters;
using BrewingHub.Core;
using ExiledToolkit;
using GameCore.HotUpdate.ReduxUI;
using HarmonyLib;
using StandIn;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrewingHub.Tests;

/// <summary>One game with the plug-in loaded, and what it showed.</summary>
internal sealed class Play : IDisposable
{
    public const long Role = 1;
    public const long Oak = 700, CellarBarrel = 701, Old = 702, Pantry = 800, Rack = 801, Stove = 802;
    public const int Berry = 101, Wheat = 102, Potato = 103, Mushroom = 104, Honey = 105, Beer = 202, Wine = 203;

    private static readonly Regex Call = new(@"^window\.__slbrewinghub\?__slbrewinghub\.(\w+)\((.*)\):window\.GameWeb\.postMessage\(""slmod\|brewinghub\|noscript""\)$", RegexOptions.Singleline);
    private readonly StringWriter _log = new();
    private readonly TextWriter _console = Console.Out;

    public Play(bool isStacking = false)
    {
        FrameLoop.Clear();
        IL2CPPChainloader.Instance.Plugins.Clear();
        new Harmony("com.dev.lorrinex.brewinghub").UnpatchAll("com.dev.lorrinex.brewinghub");
        while (PageMessages.TryTake(out _)) { }
        World = World.Load(Path.Combine(AppContext.BaseDirectory, "world", "world.json"));
        Paths.BepInExRootPath = Directory.CreateTempSubdirectory("brewinghub").FullName;
        Console.SetOut(_log);
        WebUI_Brew.ScriptRun += OnScript;
        Toast.Shown += OnToast;
        if (isStacking) IL2CPPChainloader.Instance.LoadPlugin(typeof(Stacking.StackingPlugin));
        Plugin = IL2CPPChainloader.Instance.LoadPlugin(typeof(Plugin));
        // The icon scan runs on its own thread, so frames run until the catalogue it waits for is built.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            Frames(0.05f);
            return Log.Contains("brewable foods");
        }, 10000));
    }

    public World World { get; }
    public BasePlugin Plugin { get; }
    /// <summary>Each script run on the page: the function called, or "words" and "script".</summary>
    public List<(string Function, string Arguments)> Page { get; } = new();
    public List<string> Toasts { get; } = new();
    public string Log => _log.ToString();

    /// <summary>The arguments of the last call of a page function.</summary>
    public string Last(string function) => Page.FindLast(call => call.Function == function).Arguments;

    /// <summary>The last state the page was handed.</summary>
    public JsonElement State => JsonDocument.Parse(Last("brew")).RootElement;

    public void Frames(float seconds) => FrameLoop.Run(seconds);

    /// <summary>Opens the brewing screen, and the frames that follow put the page in and send it the state.</summary>
    public void Open(long barrel)
    {
        World.Open(barrel);
        Frames(1);
    }

    /// <summary>The page posts one of our messages, and the frames that follow run it.</summary>
    public void Post(string body)
    {
        World.Post(PageCommand.Prefix + body);
        Frames(0.6f);
    }

    /// <summary>How many of an item an owner holds.</summary>
    public int Count(long owner, int item) =>
        World.Items.GetItemDataList(owner).Where(stack => stack.ItemConfigId == item).Sum(stack => stack.ItemCount);

    /// <summary>Moves every stack of an item from an owner to another, as the game would.</summary>
    public void MoveAll(long from, int item, long to)
    {
        foreach (var stack in World.Items.GetItemDataList(from).Where(stack => stack.ItemConfigId == item))
            World.Items.TryQuickMoveItem(stack.InstanceId, from, to, true, false);
    }

    public void Dispose()
    {
        WebUI_Brew.ScriptRun -= OnScript;
        Toast.Shown -= OnToast;
        Console.SetOut(_console);
    }

    private void OnScript(string script)
    {
        var match = Call.Match(script);
        Page.Add(match.Success ? (match.Groups[1].Value, match.Groups[2].Value)
            : script.StartsWith("window.__slbrewinghubWords=") ? ("words", script) : ("script", script));
    }

    private void OnToast(string source, string text, ToastKind kind) => Toasts.Add($"{kind} {source}: {text}");
}

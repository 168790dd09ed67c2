/*
 * The host's part and no more: loads a world into the game stand-in, loads Brewing Hub the way
 * BepInEx does, runs frames, and turns each line of standard input into what a player does. It
 * prints what the page, the toasts and the log receive. Usage: Host [WORLD.json] [--stacking]
 */
using System.Globalization;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BrewingHub;
using ExiledToolkit;
using GameCore.HotUpdate.ReduxUI;
using StandIn;
using UnityEngine;

var isStacking = args.Contains("--stacking");
var path = args.FirstOrDefault(arg => !arg.StartsWith("--")) ?? Path.Combine(AppContext.BaseDirectory, "world", "world.json");
var world = World.Load(path);
Paths.BepInExRootPath = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "BepInEx")).FullName;

var call = new Regex(@"^window\.__slbrewinghub\?__slbrewinghub\.(\w+)\((.*)\):window\.GameWeb\.postMessage\(""slmod\|brewinghub\|noscript""\)$", RegexOptions.Singleline);
WebUI_Brew.ScriptRun += script =>
{
    var match = call.Match(script);
    Console.WriteLine(match.Success ? $"page {match.Groups[1].Value}: {match.Groups[2].Value}"
        : script.StartsWith("window.__slbrewinghubWords=") ? $"page words ({script.Length} chars)"
        : $"page script ({script.Length} chars)");
};
Toast.Shown += (source, text, kind) => Console.WriteLine($"toast {kind} [{source}] {text}");

if (isStacking) IL2CPPChainloader.Instance.LoadPlugin(typeof(Stacking.StackingPlugin));
var plugin = IL2CPPChainloader.Instance.LoadPlugin(typeof(Plugin));
FrameLoop.Run(1);

while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine($"> {line}");
    try
    {
        switch (words[0], words.Length)
        {
            case ("open", 2): world.Open(long.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case ("close", 1): world.Close(); break;
            case ("page", > 1): world.Post(line.Trim()[5..]); break;
            case ("wait", 2): FrameLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case ("hours", 2): world.PassHours(int.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case ("set", 4):
                var entry = plugin.Config[words[1], words[2]];
                entry.BoxedValue = Convert.ChangeType(words[3], entry.SettingType, CultureInfo.InvariantCulture);
                break;
            case ("lang", 2): world.Language(words[1]); break;
            case ("away", 1): world.Travel(isHome: false); break;
            case ("home", 1): world.Travel(isHome: true); break;
            default: Console.WriteLine($"unknown: {line}"); continue;
        }
    }
    catch (Exception ex) when (ex is FormatException or OverflowException or KeyNotFoundException)
    {
        Console.WriteLine($"cannot: {line} ({ex.Message})");
        continue;
    }
    // A few frames, so what the line caused shows before the next one.
    FrameLoop.Run(1);
}

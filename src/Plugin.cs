/*
 * Starts the add-on: binds its settings, builds one shared log, a game adapter and a brewing
 * session that is handed the adapter's methods as delegates, then keeps the log file switch and
 * the session's settings in step with config. The session and log reach BrewTicker through its
 * static fields, which are filled before the component is added.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BrewingHub.Adapters;
using HarmonyLib;

namespace BrewingHub;

[BepInPlugin(Guid, "Brewing Hub", Version)]
[BepInDependency("com.dev.lorrinex.exiledtoolkit", ">=0.11.0")]
[BepInDependency(StackingGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    private const string Guid = "com.dev.lorrinex.brewinghub";
    private const string Version = "0.2.1";
    internal const string StackingGuid = "com.dev.lorrinex.stacking";

    public override void Load()
    {
        OptionalUiSize.Bind(Config);
        var isSpoilingFirst = Config.Bind("General", "FillSpoilingFirst", true,
            "When true, Load and the one-click adds fill the barrel with the food closest to spoiling first. When false, they use the freshest food first.\n设为 true 时，「放入」和一键加入会优先使用快变质的食材。设为 false 时，优先使用最新鲜的食材。");
        var isPuttingAway = Config.Bind("General", "PutBottlesAway", false,
            "When true, collecting a barrel moves every bottle of that drink in your bag to a home storage that already holds it. With no such storage, they stay in your bag.\n设为 true 时，取出一桶酒时会把背包里所有这种酒移到已经放有这种酒的家中储物里。没有这样的储物时，酒留在背包里。");
        var logToFile = Config.Bind("Diagnostics", "LogToFile", false,
            new ConfigDescription(
                "When true, what Brewing Hub does is also written to BepInEx\\brewing-hub.log, which is kept between game starts. Turn it on when reporting a problem.\n设为 true 时，Brewing Hub 的操作也会写入 BepInEx\\brewing-hub.log，该文件在重启游戏后保留。报告问题时再打开。",
                null, "ModManager.Advanced"));

        // The log file lives in the BepInEx root folder, and every part built below writes through
        // this one log.
        var log = new BrewLog(Log, Path.Combine(Paths.BepInExRootPath, "brewing-hub.log"));
        var harmony = new Harmony(Guid);
        var game = new GameBrewing(log.Write);
        // Putting away, the screen check, reading the screen and preparing are passed in as the
        // adapter's own methods.
        var session = new BrewSession(game, new WebPage(log.Write),
            game.PutAway, game.IsBrewScreenOpen, game.ReadScreen, game.Prepare, log.Write);

        OptionalLive.Watch(logToFile, (bool isOn) => log.IsFileOn = isOn);
        log.Write($"===== Brewing Hub {Version} started");
        PageMessages.Apply(harmony, log.Write);
        // Both entries are passed so the callback is tied to each; it reads both values every time
        // it runs, so the session gets the current pair whichever one changed.
        OptionalLive.Watch(() =>
        {
            session.UseSettings(isSpoilingFirst.Value, isPuttingAway.Value);
            log.Write($"spoiling first {isSpoilingFirst.Value}, put bottles away {isPuttingAway.Value}");
        }, new ConfigEntryBase[] { isSpoilingFirst, isPuttingAway });

        // These static fields are set before AddComponent, because the component is created at
        // that call.
        BrewTicker.Session = session;
        BrewTicker.Log = log.Write;
        AddComponent<BrewTicker>();
        CellarWarmUp.Start(log.WriteFileOnly);
    }
}

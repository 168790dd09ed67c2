/*
 * One test for each job of the plug-in, through the program as Plugin joins it: the loader
 * stand-in loads it, the game stand-in's frames run it, and the page, the toasts, the world and
 * the log say what happened. Jobs 3 to 9 also meet a harmless mistake that the code checks for.
 */
using BrewingHub.Adapters;
using BrewingHub.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.ReduxUI;
using static BrewingHub.Tests.Play;

namespace BrewingHub.Tests;

public sealed class JobTests
{
    /// <summary>Job 1: Load binds the settings, starts the log and the ticker that runs the session.</summary>
    [Fact]
    public void LoadBindsSettingsAndStartsTheSession()
    {
        using var play = new Play();
        Assert.Equal(true, play.Plugin.Config["General", "FillSpoilingFirst"].BoxedValue);
        Assert.Equal(false, play.Plugin.Config["General", "PutBottlesAway"].BoxedValue);
        Assert.Equal(false, play.Plugin.Config["Diagnostics", "LogToFile"].BoxedValue);
        Assert.Equal(1f, play.Plugin.Config["Page", "UiSize"].BoxedValue);
        Assert.Contains("===== Brewing Hub 0.2.1 started", play.Log);
        play.Open(Oak);
        Assert.True(play.State.GetProperty("show").GetBoolean());
    }

    /// <summary>Job 2: words, script, catalogue and state while the screen is open, hidden once it closes, in the game's language.</summary>
    [Fact]
    public void ThePageFollowsTheScreen()
    {
        using var play = new Play();
        Assert.Empty(play.Page);
        play.Open(Oak);
        Assert.Equal(["words", "script", "size", "catalog", "brew"], play.Page.Select(call => call.Function).Distinct());
        Assert.Equal("700", play.State.GetProperty("barrel").GetProperty("id").GetString());
        Assert.Equal(3, play.State.GetProperty("barrels").GetArrayLength());
        Assert.False(play.State.GetProperty("canSplit").GetBoolean());
        // The potato's icon is named without its folder; the web icon scan finds it.
        Assert.Contains("\"name\":\"Potato\",\"icon\":\"Res/Icon/potato.png\"", play.Last("catalog"));
        // The stove's berries are set apart, so only the bag's count.
        Assert.Equal(12, play.State.GetProperty("have").GetProperty("101").GetInt32());
        play.World.Close();
        play.Frames(0.6f);
        Assert.Equal("{\"show\":false}", play.Last("brew"));

        play.World.Language("zh");
        play.Open(Old);
        Assert.Equal(PageWords.Script(true), play.Last("words"));
        Assert.Contains("\\u6D46\\u679C", play.Last("catalog"));
    }

    /// <summary>An open screen that cannot brew says why on the status line.</summary>
    [Fact]
    public void AnOpenScreenAwayFromHomeSaysWhy()
    {
        using var play = new Play();
        play.Open(Oak);
        play.World.Travel(isHome: false);
        play.Frames(0.6f);
        Assert.Equal("\"Can't brew right now: you are away from home.\",\"Warning\"", play.Last("status"));
        Assert.Equal("{\"show\":false}", play.Last("brew"));
    }

    /// <summary>Job 3: Load empties the open barrel, plans from all the food and moves it in; short of food, nothing moves.</summary>
    [Fact]
    public void LoadFillsTheOpenBarrelForTheTier()
    {
        using var play = new Play();
        play.Open(Oak);
        play.MoveAll(Role, Berry, Stove);
        play.MoveAll(Pantry, Honey, Stove);
        play.Post("load|2");
        Assert.Equal("\"Not enough fresh food for a barrel of Fruit Wine.\",\"Normal\"", play.Last("status"));
        Assert.Equal(2, play.Count(Oak, Wheat));

        play.Post("load|0");
        Assert.Equal("\"The barrel is filled for Sour Ale.\",\"Normal\"", play.Last("status"));
        Assert.Equal((10, 6), (play.Count(Oak, Mushroom), play.Count(Oak, Wheat)));
        Assert.Equal(0, play.State.GetProperty("mix").GetProperty("tier").GetInt32());

        play.Open(CellarBarrel);
        play.Post("load|1");
        Assert.Equal("\"This barrel is brewing.\",\"Normal\"", play.Last("status"));
    }

    /// <summary>Job 4: one unit of a food goes into the open barrel; a food there is none of is refused.</summary>
    [Fact]
    public void AddMovesOneUnitIn()
    {
        using var play = new Play(isStacking: true);
        play.Open(Oak);
        play.Post("add|103");
        Assert.Equal("\"Added Potato from Bag.\",\"Normal\"", play.Last("status"));
        Assert.Equal((1, 5), (play.Count(Oak, Potato), play.Count(Role, Potato)));
        Assert.True(play.State.GetProperty("canSplit").GetBoolean());
        play.Post("add|50001");
        Assert.Equal("\"No fresh Berry Pie left.\",\"Normal\"", play.Last("status"));
    }

    /// <summary>Job 5: one unit comes back out to the bag; a food not in the barrel is refused.</summary>
    [Fact]
    public void RemoveTakesOneUnitOut()
    {
        using var play = new Play(isStacking: true);
        play.Open(Oak);
        play.Post("remove|102");
        Assert.Equal("\"Took Wheat out to your bag.\",\"Normal\"", play.Last("status"));
        Assert.Equal((1, 5), (play.Count(Oak, Wheat), play.Count(Role, Wheat)));
        play.Post("remove|101");
        Assert.Equal("\"No Berry in the barrel.\",\"Normal\"", play.Last("status"));
    }

    /// <summary>Job 6: everything in the barrel goes to the bag; an empty barrel is said to be empty.</summary>
    [Fact]
    public void EmptyPutsTheBarrelBackInTheBag()
    {
        using var play = new Play();
        play.Open(Oak);
        play.Post("empty");
        Assert.Equal("\"Emptied the barrel to your bag.\",\"Normal\"", play.Last("status"));
        Assert.Equal((0, 6), (play.Count(Oak, Wheat), play.Count(Role, Wheat)));
        play.Post("empty");
        Assert.Equal("\"The barrel is empty.\",\"Normal\"", play.Last("status"));
    }

    /// <summary>Job 7: a named barrel's bottles come to the bag; a barrel with nothing ready is refused.</summary>
    [Fact]
    public void CollectTakesANamedBarrelsBottles()
    {
        using var play = new Play();
        play.Open(Oak);
        play.Post("collect|702");
        Assert.Equal("\"Collected 4 Fruit Wine.\",\"Normal\"", play.Last("status"));
        Assert.Equal(4, play.Count(Role, Wine));
        play.Post("collect|700");
        Assert.Equal("\"This barrel has nothing ready.\",\"Normal\"", play.Last("status"));
    }

    /// <summary>Job 8: the open barrel is collected, loaded with the same drink and started; an idle one is refused.</summary>
    [Fact]
    public void CollectAgainBrewsTheSameDrink()
    {
        using var play = new Play();
        play.Open(Oak);
        play.Post("collectagain");
        Assert.Equal("\"This barrel has nothing ready.\",\"Normal\"", play.Last("status"));
        play.Open(Old);
        play.Post("collectagain");
        Assert.Equal("\"Collected 4 Fruit Wine. Started a barrel of Fruit Wine.\",\"Normal\"", play.Last("status"));
        Assert.Equal(4, play.Count(Role, Wine));
        Assert.Equal((int)BarrelState.Brewing, play.State.GetProperty("barrels")[2].GetProperty("state").GetInt32());
    }

    /// <summary>Job 9: a barrel marked to brew again starts again once collected; an unknown barrel is refused.</summary>
    [Fact]
    public void RebrewStartsAMarkedBarrelWhenCollected()
    {
        using var play = new Play();
        play.Open(Oak);
        play.Post("rebrew|999|1");
        Assert.Equal("\"Open a brewing barrel first.\",\"Normal\"", play.Last("status"));
        play.Post("rebrew|701|1");
        Assert.Equal("\"Cellar Barrel will brew again when collected.\",\"Normal\"", play.Last("status"));
        play.World.PassHours(5);
        play.Frames(1);
        play.Post("collect|701");
        Assert.Contains("Success Brewing Hub: Cellar Barrel: Started a barrel of Beer.", play.Toasts);
        Assert.Equal((int)BarrelState.Brewing, play.State.GetProperty("barrels")[1].GetProperty("state").GetInt32());
    }

    /// <summary>Job 10: a finished barrel is toasted with the screen closed, and bottles go to a storage that holds them.</summary>
    [Fact]
    public void ReadyToastAndBottlesPutAway()
    {
        using var play = new Play();
        // A closed-screen read first sees the barrel brewing; the next sees it done.
        play.Frames(5);
        play.World.PassHours(5);
        play.Frames(6);
        Assert.Contains("Success Brewing Hub: Cellar Barrel is ready: 3 Beer.", play.Toasts);

        play.Plugin.Config["General", "PutBottlesAway"].BoxedValue = true;
        play.Open(Oak);
        play.Post("collect|702");
        Assert.Contains("Success Brewing Hub: Put 4 Fruit Wine away in Wine Rack.", play.Toasts);
        Assert.Equal((0, 6), (play.Count(Role, Wine), play.Count(Rack, Wine)));
    }

    /// <summary>Job 11: spoiling order, the log file and the page's size follow their settings while the game runs.</summary>
    [Fact]
    public void SettingsChangeLive()
    {
        using var play = new Play();
        play.Open(Oak);
        play.Plugin.Config["General", "FillSpoilingFirst"].BoxedValue = false;
        play.Plugin.Config["Diagnostics", "LogToFile"].BoxedValue = true;
        play.Plugin.Config["Page", "UiSize"].BoxedValue = 1.5f;
        play.Post("empty");
        Assert.False(play.State.GetProperty("spoilingFirst").GetBoolean());
        Assert.Equal("1.5", play.Last("size"));
        var file = File.ReadAllText(Path.Combine(BepInEx.Paths.BepInExRootPath, "brewing-hub.log"));
        Assert.Contains("empty: done -> Emptied the barrel to your bag.", file);
    }

    /// <summary>Job 12: ready resends words and catalogue, noscript installs again, notes are logged, focus claims the keys.</summary>
    [Fact]
    public void PageUpkeep()
    {
        using var play = new Play();
        play.Open(Oak);
        var before = play.Page.Count(call => call.Function is "words" or "catalog");
        play.Post("ready");
        Assert.Equal(before + 2, play.Page.Count(call => call.Function is "words" or "catalog"));
        play.Post("noscript");
        Assert.Equal(2, play.Page.Count(call => call.Function == "script"));
        play.Post("diag|render failed|twice");
        Assert.Contains("page: render failed|twice", play.Log);
        play.Post("focus|1");
        Assert.True(GameInput.IsTextInputActive);
        play.World.Close();
        play.Frames(0.6f);
        Assert.False(GameInput.IsTextInputActive);
    }

    /// <summary>Job 13: the warm-up runs the cold paths over a made-up cellar.</summary>
    [Fact]
    public void WarmUpRunsEveryColdPath()
    {
        var result = BrewWarmUp.Run();
        Assert.Equal(new WarmUpResult(Plans: 3, Nudges: 1, CatalogFoods: 3, Sends: 4, KeptStacks: 1, HasCommand: true), result);
    }

    /// <summary>Job 14: each distinct update failure is logged once, twenty at most, with one closing note.</summary>
    [Fact]
    public void TickerReportsEachDistinctFailureOnce()
    {
        using var play = new Play();
        var failures = 0;
        void Fail(string _) => throw new InvalidOperationException(failures++ < 10 ? "page gone" : $"page gone {failures}");
        WebUI_Brew.ScriptRun += Fail;
        try
        {
            play.Open(Oak);
            play.Frames(10);
        }
        finally
        {
            WebUI_Brew.ScriptRun -= Fail;
        }
        Assert.True(failures > 30);
        Assert.Single(play.Log.Split('\n'), line => line.Contains("InvalidOperationException: page gone\n") || line.EndsWith("InvalidOperationException: page gone"));
        Assert.Equal(20, play.Log.Split('\n').Count(line => line.Contains("update failed (each distinct failure reported once)")));
        Assert.Contains("20 distinct update failures reported; further ones are not logged", play.Log);
    }
}

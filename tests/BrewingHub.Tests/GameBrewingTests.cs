/*
 * GameBrewing's unit moves over the game stand-in: split one unit at a time when the stacking
 * plug-in is loaded, whole stacks when it is not, and the refusals of each; barrels read again after
 * the world has loaded.
 */
using BrewingHub.Adapters;
using BrewingHub.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using static BrewingHub.Tests.Play;

namespace BrewingHub.Tests;

public sealed class GameBrewingTests
{
    private readonly List<string> _log = new();

    /// <summary>With stacking, units leave one at a time and the rest stays behind under a new id.</summary>
    [Fact]
    public void MoveUnitsSplitsWithStacking()
    {
        using var play = new Play(isStacking: true);
        var game = new GameBrewing(_log.Add);
        var berries = play.World.Items.GetItemDataList(Role).First(stack => stack.ItemConfigId == Berry).InstanceId;
        Assert.Equal(3, game.MoveUnits(berries, Role, Oak, 3));
        Assert.Equal((3, 9), (play.Count(Oak, Berry), play.Count(Role, Berry)));
        Assert.Equal(3, play.World.Items.GetItemDataList(Oak).Count(stack => stack.ItemConfigId == Berry));
    }

    /// <summary>Without stacking, a stack moves whole only when no more than asked; a bigger one, or a move the game refuses, moves nothing.</summary>
    [Fact]
    public void MoveUnitsWithoutStackingMovesWholeStacksOnly()
    {
        using var play = new Play();
        var game = new GameBrewing(_log.Add);
        long StackOf(int item) => play.World.Items.GetItemDataList(Role).First(stack => stack.ItemConfigId == item).InstanceId;
        Assert.Equal(0, game.MoveUnits(StackOf(Potato), Role, Oak, 2));
        Assert.Contains(_log, line => line.EndsWith("holds 6, more than the 2 asked, and cannot be split"));
        Assert.Equal(4, game.MoveUnits(StackOf(Wheat), Role, Oak, 5));
        Assert.Equal(6, play.Count(Oak, Wheat));
        Assert.Equal(0, game.MoveUnits(StackOf(Berry), Role, CellarBarrel, 12));
        Assert.Contains(_log, line => line.StartsWith("the game did not move stack"));
        Assert.Equal(12, play.Count(Role, Berry));
    }

    /// <summary>After a loading spell the same game is back, and the next read finds its barrels again.</summary>
    [Fact]
    public void ReadFindsBarrelsAfterLoading()
    {
        using var play = new Play();
        var game = new GameBrewing(_log.Add);
        Assert.Equal(3, Assert.IsType<BrewRead.Ready>(game.Read()).Cellar.Barrels.Count);
        var time = GameSingleton.Existing<BattleLogicWorld>()!._GameTimeManager!;
        time.WorldStateType = WorldStateType.Loading;
        Assert.IsType<BrewRead.NoGame>(game.Read());
        time.WorldStateType = WorldStateType.Running;
        Assert.Equal(3, Assert.IsType<BrewRead.Ready>(game.Read()).Cellar.Barrels.Count);
    }
}

/*
 * StatePrint: equal cellars print alike, changed barrels or stock order do not, and OfHeld looks
 * only at the player's own stacks. StateFeed: what reaches the page, and when it goes again.
 */
using System.Collections.Generic;
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class FeedTests
{
    private readonly List<string> _catalogs = new();
    private readonly List<string> _states = new();
    private bool _isCatalogTaken = true;
    private bool _isStateTaken = true;

    private static Stack Of(long id, int count, long ownerId = 1) =>
        new(id, (int)id, count, ownerId, "bag", 20, 10, 15);

    private static Barrel BarrelOf(int remainHours) =>
        new(100, "Oak", BarrelState.Brewing, false, 5, 2, remainHours, 24, new[] { Of(9, 1) });

    private static Cellar CellarOf(Catalog catalog, int remainHours = 3, params Stack[] stock) =>
        new(1, Rules.Shipped, catalog, stock.Length > 0 ? stock : new[] { Of(1, 2), Of(2, 3) },
            new[] { BarrelOf(remainHours) }, 100, new Mix(10, 15, 1), false);

    private StateFeed Feed() => new(
        message => { _catalogs.Add(message); return _isCatalogTaken; },
        message => { _states.Add(message); return _isStateTaken; });

    /// <summary>Equal cellars print alike; a barrel field or the stock order changes the print.</summary>
    [Fact]
    public void StatePrint_Of()
    {
        ulong print = StatePrint.Of(CellarOf(Catalog.Empty), BrewExtras.None);

        Assert.Equal(print, StatePrint.Of(CellarOf(Catalog.Empty), BrewExtras.None));
        Assert.NotEqual(print, StatePrint.Of(CellarOf(Catalog.Empty, 4), BrewExtras.None));
        Assert.NotEqual(print, StatePrint.Of(CellarOf(Catalog.Empty, 3, Of(2, 3), Of(1, 2)), BrewExtras.None));
    }

    /// <summary>OfHeld ignores stacks owned by someone else but not the player's own.</summary>
    [Fact]
    public void StatePrint_OfHeld()
    {
        Barrel open = BarrelOf(3);
        ulong print = StatePrint.OfHeld(new[] { Of(1, 2), Of(2, 3, 7) }, 1, open);

        Assert.Equal(print, StatePrint.OfHeld(new[] { Of(1, 2), Of(2, 9, 7) }, 1, open));
        Assert.NotEqual(print, StatePrint.OfHeld(new[] { Of(1, 4), Of(2, 3, 7) }, 1, open));
    }

    /// <summary>State goes only on change, null extras reading as None; the catalogue once, then again only as a new object.</summary>
    [Fact]
    public void Send_OnlyOnChange()
    {
        StateFeed feed = Feed();
        Catalog catalog = Catalog.Empty with { };

        feed.Send(CellarOf(catalog), BrewExtras.None);
        feed.Send(CellarOf(catalog), BrewExtras.None);
        Assert.Single(_states);
        feed.Send(CellarOf(catalog), null);
        Assert.Single(_states);
        feed.Send(CellarOf(catalog, 4), BrewExtras.None);
        Assert.Equal(2, _states.Count);
        Assert.Single(_catalogs);

        feed.Send(CellarOf(catalog with { }, 4), BrewExtras.None);
        Assert.Equal(2, _catalogs.Count);
        Assert.Equal(3, _states.Count);
    }

    /// <summary>A state the page did not take goes again, without the catalogue.</summary>
    [Fact]
    public void Send_FailedStateRetried()
    {
        StateFeed feed = Feed();
        _isStateTaken = false;
        feed.Send(CellarOf(Catalog.Empty), BrewExtras.None);
        _isStateTaken = true;
        feed.Send(CellarOf(Catalog.Empty), BrewExtras.None);

        Assert.Equal(2, _states.Count);
        Assert.Single(_catalogs);
    }

    /// <summary>A catalogue the page did not take holds the state back, and both go next time.</summary>
    [Fact]
    public void Send_FailedCatalogueHoldsState()
    {
        StateFeed feed = Feed();
        _isCatalogTaken = false;
        feed.Send(CellarOf(Catalog.Empty), BrewExtras.None);
        Assert.Empty(_states);

        _isCatalogTaken = true;
        feed.Send(CellarOf(Catalog.Empty), BrewExtras.None);
        Assert.Equal(2, _catalogs.Count);
        Assert.Single(_states);
    }

    /// <summary>A close is sent once, and the same state after it is sent again.</summary>
    [Fact]
    public void Send_HiddenOnceThenStateAgain()
    {
        StateFeed feed = Feed();
        feed.Send(CellarOf(Catalog.Empty), BrewExtras.None);
        feed.Send(null, BrewExtras.None);
        feed.Send(null, BrewExtras.None);
        Assert.Equal(new[] { BrewView.NoState() }, _states.GetRange(1, _states.Count - 1));

        feed.Send(CellarOf(Catalog.Empty), BrewExtras.None);
        Assert.Equal(3, _states.Count);
        Assert.Equal(_states[0], _states[2]);
    }
}

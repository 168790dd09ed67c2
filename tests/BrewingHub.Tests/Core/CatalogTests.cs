/*
 * CatalogBuild over a small fake table set, CatalogCache serving and rebuilding by key, and
 * SlicedJob pausing on a false step or a spent slice.
 */
using System.Collections.Generic;
using System.Linq;
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class CatalogTests
{
    private sealed class FakeTables : ICatalogTables
    {
        public IReadOnlyList<int> Drinks { get; } = new[] { 202, 203 };
        public IconIndex? Icons { get; set; } = IconIndex.Empty;

        public IEnumerable<IReadOnlyList<int>> RecipeResults() => new[] { new[] { 10 } };

        public IEnumerable<FoodRow?> Foods() => new[]
        {
            new FoodRow(10, "Stew", "berry", 5, 5, null), null,
            new FoodRow(11, "Berry", "berry", 2, 1, 48), new FoodRow(50000, "Pie", "", 9, 9, null),
        };

        public IEnumerable<(IReadOnlyList<int> Materials, IReadOnlyList<int> Products)> Productions() => new (IReadOnlyList<int>, IReadOnlyList<int>)[]
        {
            (new[] { 202, 205 }, new[] { 301 }), (new[] { 400 }, new[] { 203 }), (new[] { 203 }, new int[0]),
        };

        public IEnumerable<IReadOnlyList<int>> Requests() => new[] { new[] { 202 }, new[] { 202, 203 }, new[] { 999 } };

        public (string Name, string? Icon)? Item(int id) => id == 203 ? null : ($"N{id}", "berry");

        public string Description(int id) => $"D{id}";
    }

    private int _starts;
    private int _ran;

    private static Catalog Build(FakeTables tables)
    {
        var build = new CatalogBuild(tables);
        foreach (bool _ in build.Steps()) { }
        return build.Result!;
    }

    private CatalogBuild Start()
    {
        _starts++;
        return new CatalogBuild(new FakeTables());
    }

    private IEnumerable<bool> Steps(params bool[] steps)
    {
        foreach (bool step in steps) { _ran++; yield return step; }
    }

    /// <summary>A drink is used where it is a material; the first product is the use, other materials its companions.</summary>
    [Fact]
    public void Build_UsesAndAsks()
    {
        Catalog catalog = Build(new FakeTables());

        Use use = Assert.Single(catalog.Drinks[0].UsedIn);
        Assert.Equal(301, use.MakesId);
        Assert.Equal(new[] { 205 }, use.WithIds);
        Assert.Empty(catalog.Drinks[1].UsedIn);
        Assert.Equal(new[] { 2, 1 }, catalog.Drinks.Select(d => d.Asks));
    }

    /// <summary>Recipe results and ids from 50000 are dishes, null rows are skipped, unknown items are named by id.</summary>
    [Fact]
    public void Build_FoodsAndNames()
    {
        Catalog catalog = Build(new FakeTables());

        Assert.Equal(new[] { 10, 11, 50000 }, catalog.Ingredients.Keys.OrderBy(id => id));
        Assert.True(catalog.Ingredients[10].IsDish);
        Assert.False(catalog.Ingredients[11].IsDish);
        Assert.True(catalog.Ingredients[50000].IsDish);
        Assert.Equal("Item 203", catalog.Drinks[1].Name);
        Assert.Equal("N301", catalog.Items[301].Name);
    }

    /// <summary>The build yields false while there are no icons, then resolves icons and finishes.</summary>
    [Fact]
    public void Build_WaitsForIcons()
    {
        var tables = new FakeTables { Icons = null };
        var build = new CatalogBuild(tables);
        using IEnumerator<bool> steps = build.Steps().GetEnumerator();
        while (steps.MoveNext() && steps.Current) { }

        Assert.True(steps.MoveNext());
        Assert.False(steps.Current);
        Assert.Null(build.Result);

        tables.Icons = IconIndex.Build(new[] { "Icon/berry.png" });
        while (steps.MoveNext()) Assert.True(steps.Current);
        Assert.Equal("Icon/berry.png", build.Result!.Ingredients[11].Icon);
        Assert.Equal("Icon/berry.png", build.Result.Drinks[0].Icon);
    }

    /// <summary>The cache serves the built catalog for its key and the old one while a new key builds.</summary>
    [Fact]
    public void Cache_ServesAndRebuilds()
    {
        var cache = new CatalogCache<string>();
        Assert.Null(cache.For("a", false, Start));
        Catalog? first = cache.Advance(() => false);
        Assert.NotNull(first);
        Assert.Same(first, cache.For("a", false, Start));

        Assert.Same(first, cache.For("b", false, Start));
        Assert.True(cache.IsBuilding);
        Catalog? second = cache.Advance(() => false);
        Assert.NotSame(first, second);
        Assert.Same(second, cache.For("b", false, Start));
        Assert.Equal(2, _starts);
    }

    /// <summary>A running build restarts for a new key or a need for drinks, not for the same request.</summary>
    [Fact]
    public void Cache_Restarts()
    {
        var cache = new CatalogCache<string>();
        cache.For("a", false, Start);
        cache.For("a", false, Start);
        Assert.Equal(1, _starts);
        cache.For("b", false, Start);
        Assert.Equal(2, _starts);
        cache.For("b", true, Start);
        Assert.Equal(3, _starts);
        cache.For("b", false, Start);
        Assert.Equal(3, _starts);

        cache.Advance(() => false);
        Assert.NotNull(cache.Built("b", true));
        Assert.Null(cache.Built("a", false));
    }

    /// <summary>Drop stops the running build but keeps the finished catalog.</summary>
    [Fact]
    public void Cache_DropKeepsFinished()
    {
        var cache = new CatalogCache<string>();
        cache.For("a", false, Start);
        Catalog? built = cache.Advance(() => false);
        cache.For("b", false, Start);

        cache.Drop();

        Assert.False(cache.IsBuilding);
        Assert.Null(cache.Built("a", true));
        Assert.Null(cache.Advance(() => false));
        Assert.Same(built, cache.For("a", false, Start));
    }

    /// <summary>A job stops after a false step and when the slice is spent, then runs to its end.</summary>
    [Fact]
    public void SlicedJob_Slices()
    {
        var job = new SlicedJob(Steps(true, false, true, true));

        Assert.False(job.Advance(() => false));
        Assert.Equal(2, _ran);
        Assert.False(job.Advance(() => true));
        Assert.Equal(3, _ran);
        Assert.True(job.Advance(() => false));
        Assert.Equal(4, _ran);
        Assert.True(job.IsDone);
    }
}

/*
 * PageCommand.Parse: each verb the page may send, once, and the shapes it must refuse:
 * foreign or miscased prefixes, wrong field counts, bad numbers and bad switches.
 */
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class PageCommandTests
{
    private static PageCommand? Parse(string body) => PageCommand.Parse(PageCommand.Prefix + body);

    /// <summary>Every verb parses to its record, and a diagnostic keeps the pipes in its text.</summary>
    [Fact]
    public void Parse_EveryVerb()
    {
        Assert.Equal(new PageCommand.Ready(), Parse("ready"));
        Assert.Equal(new PageCommand.NoScript(), Parse("noscript"));
        Assert.Equal(new PageCommand.Note("a|b|"), Parse("diag|a|b|"));
        Assert.Equal(new PageCommand.Focus(true), Parse("focus|1"));
        Assert.Equal(new PageCommand.Focus(false), Parse("focus|0"));
        Assert.Equal(new PageCommand.Load(2), Parse("load|2"));
        Assert.Equal(new PageCommand.Add(42), Parse("add|42"));
        Assert.Equal(new PageCommand.Remove(7), Parse("remove|7"));
        Assert.Equal(new PageCommand.Empty(), Parse("empty"));
        Assert.Equal(new PageCommand.Collect(3000000000), Parse("collect|3000000000"));
        Assert.Equal(new PageCommand.CollectAgain(), Parse("collectagain"));
        Assert.Equal(new PageCommand.Rebrew(9, true), Parse("rebrew|9|1"));
        Assert.Equal(new PageCommand.Rebrew(9, false), Parse("rebrew|9|0"));
    }

    /// <summary>Foreign, miscased, over-long, out-of-range, signed, spaced and overflowing input is null.</summary>
    [Fact]
    public void Parse_Refuses()
    {
        Assert.Null(PageCommand.Parse(null!));
        Assert.Null(PageCommand.Parse("slmod|other|ready"));
        Assert.Null(PageCommand.Parse("SLMOD|brewinghub|ready"));
        Assert.Null(PageCommand.Parse(PageCommand.Prefix));
        Assert.Null(Parse("Ready"));
        Assert.Null(Parse("ready|"));
        Assert.Null(Parse("load|2|junk"));
        Assert.Null(Parse("load|3"));
        Assert.Null(Parse("add|-1"));
        Assert.Null(Parse("add|+5"));
        Assert.Null(Parse("add| 1"));
        Assert.Null(Parse("add|0"));
        Assert.Null(Parse("add|3000000000"));
        Assert.Null(Parse("rebrew|9|2"));
        Assert.Null(Parse("focus|true"));
        Assert.Null(Parse("diag"));
    }
}

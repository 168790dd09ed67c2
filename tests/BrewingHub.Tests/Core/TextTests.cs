/*
 * IconIndex: matching icon names to shipped files by stem. JsText.Literal: the characters a
 * script literal must escape.
 */
using BrewingHub.Core;
using Xunit;

namespace BrewingHub.Tests;

public class TextTests
{
    private static readonly IconIndex _icons = IconIndex.Build(new[] { "a/Berry.png", "b\\berry.jpg", "c/maki" });

    /// <summary>Names match by stem whatever the case, extension or slashes, and the path the name ends with wins.</summary>
    [Fact]
    public void IconIndex_Resolve()
    {
        Assert.Equal("a/Berry.png", _icons.Resolve("BERRY"));
        Assert.Equal("a/Berry.png", _icons.Resolve("berry.webp"));
        Assert.Equal("b/berry.jpg", _icons.Resolve("x\\B\\Berry.JPG"));
        Assert.Equal("b/berry.jpg", _icons.Resolve("x/b/berry.jpg"));
        Assert.Equal("c/maki", _icons.Resolve("maki.png"));
    }

    /// <summary>Blank and unknown names resolve to null.</summary>
    [Fact]
    public void IconIndex_ResolveNothing()
    {
        Assert.Null(_icons.Resolve(""));
        Assert.Null(IconIndex.Build(new[] { " .png" }).Resolve(" "));
        Assert.Null(_icons.Resolve("plum"));
        Assert.Null(IconIndex.Empty.Resolve("berry"));
    }

    /// <summary>Quote, backslash, &lt;, the separators and control characters are escaped; the rest is copied.</summary>
    [Fact]
    public void JsText_Literal()
    {
        Assert.Equal("\"a\\\"b\\\\c\\u003c/d\"", JsText.Literal("a\"b\\c</d"));
        Assert.Equal("\"\\u2028\\u2029\\u000a\\u0000\\u001f 中\"", JsText.Literal("\u2028\u2029\n\0\u001f 中"));
        Assert.Equal("\"\"", JsText.Literal(null));
    }
}

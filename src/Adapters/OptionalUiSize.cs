/*
 * Binds the page's UI size setting; WebPage reads it and applies it to the page, again whenever
 * it changes.
 */
using BepInEx.Configuration;

namespace BrewingHub.Adapters;

/// <summary>
/// How large the brewing page is drawn, 1 being its own size.
/// </summary>
internal static class OptionalUiSize
{
    /// <summary>The bound setting; null before Bind.</summary>
    private static ConfigEntry<float>? _size;

    /// <summary>The size the page should have; 1 before the setting is bound.</summary>
    public static float Size => _size?.Value ?? 1f;

    /// <summary>Binds the setting in the plug-in's config.</summary>
    public static void Bind(ConfigFile config) =>
        _size = config.Bind("Page", "UiSize", 1f,
            "How large the brewing page is drawn: 1 is its own size, 1.25 a quarter larger.\n酿酒页面的显示大小：1 为原始大小，1.25 为放大四分之一。");
}

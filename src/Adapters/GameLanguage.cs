/*
 * Tells whether the game shows Chinese, from the language it is set to.
 */
using GameCore.HotUpdate;

namespace BrewingHub.Adapters;

/// <summary>
/// The game's language, as the plug-in's words need it.
/// </summary>
internal static class GameLanguage
{
    /// <summary>True while the game's language is a Chinese one.</summary>
    public static bool IsChinese() =>
        LanguageManager.CurrentLanguage?.StartsWith("zh", StringComparison.OrdinalIgnoreCase) == true;
}

/*
 * Builds both language scripts once, when the class is first used, and afterwards only picks one,
 * so asking for wording never rebuilds the text.
 */
using System.Linq;

namespace BrewingHub.Core;

/// Every word the hub page shows, both languages at once.
public static class PageWords
{
    private static readonly string English = Statement(false);
    private static readonly string Chinese = Statement(true);

    /// The script the page runs first. Which language is part of the answer,
    /// so the wording never has to wait for a second message.
    public static string Script(bool isChinese) => isChinese ? Chinese : English;

    /// <summary>
    /// Each pair becomes its key and the wording for this language, both written as script
    /// literals.
    /// </summary>
    private static string Statement(bool isChinese) =>
        "window.__slbrewinghubWords={"
        + string.Join(",", Texts.Page.Select(word => JsText.Literal(word.Key) + ":" + JsText.Literal(word.Phrase.Pick(isChinese))))
        + "};";
}

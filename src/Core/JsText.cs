/*
 * Wraps text in double quotes as a JavaScript literal. It escapes the quote, backslash, <, the two
 * separators and control characters, and copies everything else unchanged.
 */
using System.Globalization;
using System.Text;

namespace BrewingHub.Core;

/// <summary>
/// A string as a JavaScript string literal, safe to place where the page will read it as
/// script.
/// </summary>
/// <remarks>
/// Only the characters that could end the literal or a script element are escaped:
/// <list type="bullet">
/// <item><description>a quote or backslash, which end the string</description></item>
/// <item><description>the line and paragraph separators, which end a line in JavaScript</description></item>
/// <item><description><c>&lt;</c>, so no <c>&lt;/</c> can end the script element</description></item>
/// <item><description>every control character below U+0020, written as <c>\u00XX</c></description></item>
/// </list>
/// </remarks>
public static class JsText
{
    /// <summary>LINE SEPARATOR, an end of line for JavaScript.</summary>
    private const char LineSeparator = '\u2028';

    /// <summary>PARAGRAPH SEPARATOR, an end of line for JavaScript.</summary>
    private const char ParagraphSeparator = '\u2029';

    public static string Literal(string? text)
    {
        // The capacity adds two for the quotes; a null text becomes the empty literal "".
        var sb = new StringBuilder((text?.Length ?? 0) + 2).Append('"');
        string value = text ?? "";
        foreach (char c in value)
        {
            switch (c)
            {
                // Backslash and quote are matched before the default branch, so they get short
                // escapes rather than hex.
                case '\\': sb.Append("\\\\"); break;
                case '"': sb.Append("\\\""); break;
                // a bare '<' could end the script element inside the string
                case '<': sb.Append("\\u003c"); break;
                case LineSeparator:
                case ParagraphSeparator:
                    sb.Append(@"\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    break;
                // A raw newline, NUL or control byte inside the literal is what ends the
                // string in the page script.
                default:
                    if (c < 0x20)
                    {
                        sb.Append(@"\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else sb.Append(c);
                    break;
            }
        }
        return sb.Append('"').ToString();
    }
}

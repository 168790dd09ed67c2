/*
 * Wraps a body writer in one outer JSON object and returns the result as UTF-8 text; every
 * BrewView message goes through it.
 */
using System.Text;
using System.Text.Json;

namespace BrewingHub.Core;

/// <summary>
/// Keeps Utf8JsonWriter's using pattern out of every message builder.
/// </summary>
internal static class Json
{
    public static string Object(Action<Utf8JsonWriter> body)
    {
        using var stream = new MemoryStream();
        using (var json = new Utf8JsonWriter(stream))
        {
            json.WriteStartObject();
            body(json);
            json.WriteEndObject();
        }

        // The writer is disposed at the end of its using block, which flushes it, so the stream
        // holds the complete object before it is read.
        return Encoding.UTF8.GetString(stream.ToArray());
    }
}

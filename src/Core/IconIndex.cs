/*
 * Indexes shipped icon paths by file stem, ignoring case, and maps a catalog icon name back to one
 * of them; CatalogBuild resolves every food's and named item's icon through Resolve.
 */
using System.Text.Json;

namespace BrewingHub.Core;

/// <summary>
/// Resolves the name the catalog gives an icon to a file that ships under Res/Icon/,
/// matching file names without regard to case or extension.
/// </summary>
public sealed class IconIndex
{
    public static readonly IconIndex Empty = new(new Dictionary<string, List<string>>());

    private readonly IReadOnlyDictionary<string, List<string>> _pathsByName;

    private IconIndex(IReadOnlyDictionary<string, List<string>> pathsByName)
    {
        _pathsByName = pathsByName;
    }

    /// <summary>A path's file name without its extension.</summary>
    private static string FileStem(string path)
    {
        // Backslashes are normalised only to find the last separator, so Res\Icon\berry.png gives
        // berry; a name like .hidden, whose only dot is first, keeps it.
        string name = path[(path.Replace('\\', '/').LastIndexOf('/') + 1)..];
        int dot = name.LastIndexOf('.');
        return dot > 0 ? name[..dot] : name; // an extensionless file is its own name
    }

    /// <summary>Groups the files by their stem, ignoring case: Maki.png and MAKI.jpg both
    /// answer for maki.</summary>
    public static IconIndex Build(IEnumerable<string> relativePaths)
    {
        var pathsByName = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (string relative in relativePaths)
        {
            string key = FileStem(relative);
            if (!pathsByName.TryGetValue(key, out var files))
                pathsByName[key] = files = new List<string>();
            // Paths are stored with forward slashes in input order, and a list exists only once a
            // path is added, so no list is empty.
            files.Add(relative.Replace('\\', '/'));
        }
        return new IconIndex(pathsByName);
    }

    /// <summary>The file the catalog means, or null when nothing was shipped under it.</summary>
    /// <remarks>
    /// Among files sharing a stem, the one the name ends with wins; the first file stands
    /// only when the name matches none of them.
    /// </remarks>
    public string? Resolve(string named)
    {
        if (string.IsNullOrWhiteSpace(named) ||
            !_pathsByName.TryGetValue(FileStem(named), out var paths)) return null;
        string hint = named.Replace('\\', '/');
        // With paths a/berry.png and b/berry.png, the name x/b/berry.png picks the second and a
        // bare berry falls back to the first.
        return paths.Find(path => hint.EndsWith(path, StringComparison.OrdinalIgnoreCase))
            ?? paths[0];
    }
}

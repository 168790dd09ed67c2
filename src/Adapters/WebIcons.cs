/*
 * Indexes the icon files under the game's web Res/Icon/ folder on a background task, with paths
 * relative to the web root as the page loads them, and answers with a note on what it found.
 */
using BrewingHub.Core;
using UnityEngine;

namespace BrewingHub.Adapters;

/// <summary>
/// The icons the brewing page can show.
/// </summary>
internal static class WebIcons
{
    /// <summary>Starts the scan; a missing folder fails the task, which the caller logs.</summary>
    public static Task<(IconIndex Icons, string Note)> StartScan()
    {
        // The path is read here, on the frame thread, as the engine wants.
        var web = Path.Combine(Application.streamingAssetsPath, "Web");
        return Task.Run(() =>
        {
            var folder = Path.Combine(web, "Res", "Icon");
            var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(web, file)).ToList();
            return (IconIndex.Build(files), $"indexed {files.Count} web icons under {folder}");
        });
    }
}

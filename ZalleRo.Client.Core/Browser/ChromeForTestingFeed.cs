/*
 * Picks the Stable channel's version and win64 chrome download URL out of the Chrome for Testing
 * JSON feed. It walks channels, then Stable, then downloads, then the chrome array, and returns
 * the first win64 entry. Any missing step, a chrome value that is not an array, or an empty
 * version or url ends in InvalidOperationException.
 */
using System.Text.Json;

namespace ZalleRo.Client.Core.Browser;

public sealed record ChromeDownload(string Version, string Url);

/// <summary>
/// Reads Chrome for Testing's "last-known-good-versions-with-downloads" feed.
/// </summary>
public static class ChromeForTestingFeed
{
    /// <summary>The Stable channel's version and its win64 chrome download; throws when the feed lacks them.</summary>
    public static ChromeDownload ResolveStableWin64(string json)
    {
        // Malformed JSON throws JsonException here, not the InvalidOperationException thrown
        // below.
        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.TryGetProperty("channels", out var channels)
            && channels.TryGetProperty("Stable", out var stable)
            && stable.TryGetProperty("version", out var version)
            && stable.TryGetProperty("downloads", out var downloads)
            && downloads.TryGetProperty("chrome", out var chrome)
            && chrome.ValueKind == JsonValueKind.Array)
        {
            foreach (var entry in chrome.EnumerateArray())
            {
                // The version is checked inside the loop, so a Stable channel without a version
                // throws even when a win64 entry exists. A platform or url that is not a string
                // makes GetString throw InvalidOperationException.
                if (entry.TryGetProperty("platform", out var platform) && platform.GetString() == "win64"
                    && entry.TryGetProperty("url", out var url) && url.GetString() is { Length: > 0 } u
                    && version.GetString() is { Length: > 0 } v)
                {
                    return new ChromeDownload(v, u);
                }
            }
        }

        throw new InvalidOperationException("The Chrome for Testing feed has no Stable win64 chrome download.");
    }
}

namespace ZalleRo.Client.Core.Identity;

/// <summary>
/// Local per-user marker for the leaderboard's "your first manual donation" beat.
/// One file under LocalAppData holding a line per recorded username — per user,
/// per device, never synced.
/// </summary>
public static class FirstPurchaseFlag
{
    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalleRo", "first-purchase-done");

    public static bool IsSet(string username, string? filePath = null)
    {
        var path = filePath ?? DefaultPath;
        if (!File.Exists(path)) return false;
        var key = username.Trim();
        // The match is exact and case-sensitive once both sides are trimmed. A missing file means
        // no user is marked.
        return File.ReadAllLines(path).Any(l => l.Trim() == key);
    }

    public static void Mark(string username, string? filePath = null)
    {
        var path = filePath ?? DefaultPath;
        // Skipping names already present keeps each username on a single line.
        if (IsSet(username, path)) return;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.AppendAllText(path, username.Trim() + Environment.NewLine);
    }

    /// <summary>Is the arriving stats row the user's first manual donation?</summary>
    public static bool IsFirstManual(bool localSet, long serverTotalCents)
        => !localSet && serverTotalCents <= 0;
}

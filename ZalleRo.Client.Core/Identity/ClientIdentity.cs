namespace ZalleRo.Client.Core.Identity;

/// <summary>
/// Permanent per-install identity for the leaderboard. A GUID generated once on
/// first launch and never regenerated — if the stored value is missing OR
/// malformed, a new one is written so we never send a broken id.
///
/// Kept in a dedicated, non-secret text file: it is an opaque random GUID,
/// stable across restarts but disposable (a wiped id only means a new
/// leaderboard entry).
///
/// The primary store is the roaming APPDATA root so the id survives a profile
/// move; the legacy LOCALAPPDATA file is read as a migration source (and
/// rewritten to the roaming root) so an existing install keeps its id.
/// </summary>
public static class ClientIdentity
{
    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "ZalleRo", "client-id");

    public static string LegacyPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalleRo", "client-id");

    /// <summary>Stored GUID text, creating the file on first use.</summary>
    public static string GetOrCreate(string? filePath = null, string? legacyPath = null)
    {
        var path = filePath ?? DefaultPath;
        // The legacy location is applied only on the default path, so a
        // caller-supplied store (tests) reads exactly what it wrote.
        var legacy = legacyPath ?? (filePath == null ? LegacyPath : null);
        // The roaming file wins. The legacy file is copied forward only when the roaming one is
        // absent or malformed, so an existing install keeps its id.
        if (TryRead(path, out var id)) return id;
        if (legacy != null
            && TryRead(legacy, out var migrated)) { Write(path, migrated); return migrated; }

        // This overwrites any malformed stored value with a new GUID.
        var fresh = Guid.NewGuid().ToString();
        Write(path, fresh);
        return fresh;
    }

    static bool TryRead(string path, out string id)
    {
        id = "";
        try
        {
            if (!File.Exists(path)) return false;
            // Surrounding whitespace and newlines are ignored, and any read error counts as no
            // stored id.
            var text = File.ReadAllText(path).Trim();
            if (!Guid.TryParse(text, out _)) return false; // broken → regenerate
            id = text;
            return true;
        }
        catch { return false; }
    }

    static void Write(string path, string id)
    {
        // Creates the folder on first run. Write errors are not caught and reach the caller of
        // GetOrCreate.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, id);
    }
}

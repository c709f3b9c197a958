namespace ZalleRo.Client.Core.Cache;

/// <summary>
/// Where the popup images live, and the default media the app ships to seed them.
/// </summary>
public static class CachePaths
{
    public static string DefaultFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalleRo", "cache");

    /// <summary>The default media copied to the app's output.</summary>
    public static string DefaultMediaFolder => Path.Combine(AppContext.BaseDirectory, "Assets", "default-media");

    /// <summary>The popup image folder, seeded with the default media the first time it is made.</summary>
    public static string CacheFolder => Ensure();

    public static string Ensure(string? folder = null, string? mediaFolder = null)
    {
        var path = folder ?? DefaultFolder;
        if (!Directory.Exists(path)) RestoreDefaults(path, mediaFolder);
        return path;
    }

    /// <summary>Copies the default media into the folder, replacing same-named files; returns how many were copied.</summary>
    public static int RestoreDefaults(string? folder = null, string? mediaFolder = null)
    {
        var path = folder ?? DefaultFolder;
        var media = mediaFolder ?? DefaultMediaFolder;
        Directory.CreateDirectory(path);
        if (!Directory.Exists(media)) return 0;

        var copied = 0;
        foreach (var file in Directory.EnumerateFiles(media))
        {
            File.Copy(file, Path.Combine(path, Path.GetFileName(file)), overwrite: true);
            copied++;
        }
        return copied;
    }
}

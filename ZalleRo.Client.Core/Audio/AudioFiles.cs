namespace ZalleRo.Client.Core.Audio;

public static class AudioFiles
{
    private static readonly string[] Extensions = [".mp3", ".wav"];

    /// <summary>
    /// Names (not paths) of the .mp3 and .wav files in the folder, sorted; empty for a blank or
    /// missing folder.
    /// </summary>
    public static IReadOnlyList<string> Scan(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return [];
        return Directory.EnumerateFiles(folder)
            .Where(f => Extensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
            .Select(Path.GetFileName)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToArray()!;
    }
}

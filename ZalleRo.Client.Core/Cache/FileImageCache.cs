using ZalleRo.Client.Core.Random;

namespace ZalleRo.Client.Core.Cache;

/// <summary>
/// The image files (png, jpg, jpeg, gif, bmp) in one folder, as full paths. The folder is read on
/// every call, so files added or deleted show up at once.
/// </summary>
public sealed class FileImageCache(string folder, IRandomSource rng) : IImageCache
{
    private static readonly string[] Extensions = [".png", ".jpg", ".jpeg", ".gif", ".bmp"];

    public IReadOnlyList<string> List()
    {
        if (!Directory.Exists(folder)) return [];
        return Directory.EnumerateFiles(folder)
            .Where(f => Extensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public string GetRandomPath()
    {
        var all = List();
        if (all.Count == 0) throw new InvalidOperationException("The image cache is empty.");
        return all[rng.Next(0, all.Count)];
    }

    public int Count => List().Count;
}

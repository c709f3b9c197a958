/*
 * Tests FileImageCache, which lists the image files in a folder on every call, and CachePaths,
 * which seeds a cache folder from a media folder and restores it from there.
 */
using ZalleRo.Client.Core.Cache;
using ZalleRo.Client.Core.Random;

namespace ZalleRo.Tests;

public class CacheTests
{
    [Fact]
    public void ImageCacheReadsTheFolderEachTime()
    {
        using var dir = new TempDir();
        var cache = new FileImageCache(dir.Path, new SystemRandomSource());
        Assert.Equal(0, cache.Count);
        // An empty folder gives a Count of 0, and GetRandomPath throws rather than returning
        // nothing.
        Assert.Throws<InvalidOperationException>(() => cache.GetRandomPath());

        foreach (var name in new[] { "b.JPEG", "a.png", "c.gif", "d.bmp", "e.jpg", "notes.txt" })
            File.WriteAllText(dir.File(name), "");
        // Files ending in png, jpeg, gif, bmp or jpg are matched regardless of case and come back
        // as full paths sorted by name; the .txt file is left out.
        Assert.Equal(new[] { "a.png", "b.JPEG", "c.gif", "d.bmp", "e.jpg" }.Select(dir.File), cache.List());
        Assert.Contains(cache.GetRandomPath(), cache.List());

        File.Delete(dir.File("a.png"));
        // The count drops right after the delete, so nothing is cached between calls.
        Assert.Equal(4, cache.Count);
        Assert.Empty(new FileImageCache(dir.File("missing"), new SystemRandomSource()).List());
    }

    [Fact]
    public void CacheFolderIsSeededOnlyWhenFirstMadeAndRestoreCopiesTheDefaults()
    {
        using var dir = new TempDir();
        var media = dir.File("media");
        Directory.CreateDirectory(media);
        File.WriteAllText(Path.Combine(media, "one.png"), "1");
        File.WriteAllText(Path.Combine(media, "two.png"), "2");
        var cache = dir.File("cache");

        // Ensure returns the cache path and copies both media files because it is the call that
        // creates the folder.
        Assert.Equal(cache, CachePaths.Ensure(cache, media));
        Assert.Equal(2, Directory.GetFiles(cache).Length);

        File.Delete(Path.Combine(cache, "one.png"));
        // The folder already exists now, so nothing is copied and the deleted file stays gone.
        CachePaths.Ensure(cache, media);
        Assert.Single(Directory.GetFiles(cache));

        File.WriteAllText(Path.Combine(cache, "two.png"), "changed");
        // RestoreDefaults overwrites existing copies and returns how many files it copied, so the
        // changed two.png reads "2" again; a missing media folder gives 0.
        Assert.Equal(2, CachePaths.RestoreDefaults(cache, media));
        Assert.Equal("2", File.ReadAllText(Path.Combine(cache, "two.png")));
        Assert.Equal(0, CachePaths.RestoreDefaults(cache, dir.File("no-media")));
    }
}

/*
 * Provides image paths: a full list, one random pick, and a count.
 */
namespace ZalleRo.Client.Core.Cache;

public interface IImageCache
{
    IReadOnlyList<string> List();

    string GetRandomPath();

    int Count { get; }
}

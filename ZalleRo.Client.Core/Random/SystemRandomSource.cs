/*
 * Forwards both random calls to the process-wide shared System.Random, so every instance draws
 * from one generator.
 */
namespace ZalleRo.Client.Core.Random;

/// <summary>Thread-safe RNG wrapper backed by System.Random.Shared.</summary>
public sealed class SystemRandomSource : IRandomSource
{
    private readonly System.Random _random = System.Random.Shared;
    /// <summary>
    /// The upper bound is exclusive: Next(0, 3) returns 0, 1 or 2.
    /// </summary>
    public int Next(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    public double NextDouble() => _random.NextDouble();
}

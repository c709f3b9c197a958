/*
 * Supplies random integers in a half-open range and random doubles.
 */
namespace ZalleRo.Client.Core.Random;

public interface IRandomSource
{
    int Next(int minInclusive, int maxExclusive);

    double NextDouble();
}

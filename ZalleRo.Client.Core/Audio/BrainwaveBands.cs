/*
 * Holds the beat-frequency offsets in Hz that BinauralSynth adds per band.
 */
namespace ZalleRo.Client.Core.Audio;

public static class BrainwaveBands
{
    public static IReadOnlyList<int> Offsets { get; } = new[] { 0, 1, 3, 4, 6, 8, 12, 16, 24, 32 };
}

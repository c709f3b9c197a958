namespace ZalleRo.Client.Core.Audio;

/// <summary>A named binaural setup; BarLevels follow <see cref="BrainwaveBands.Offsets"/>.</summary>
public sealed record AudioPreset(string Name, double BaseHz, double BinauralVolume, double[] BarLevels);

public static class AudioPresets
{
    /// <summary>
    /// One preset per brainwave band, each raising the offsets that fall in that band
    /// (offsets 0, 1, 3, 4, 6, 8, 12, 16, 24, 32 Hz).
    /// </summary>
    public static IReadOnlyList<AudioPreset> All { get; } =
    [
        new("Delta", 100, 0.6, [0, 1, 0.8, 0.5, 0, 0, 0, 0, 0, 0]),
        new("Theta", 150, 0.6, [0, 0, 0, 0.5, 1, 0.6, 0, 0, 0, 0]),
        new("Alpha", 200, 0.6, [0, 0, 0, 0, 0, 0.6, 1, 0, 0, 0]),
        new("Beta", 250, 0.5, [0, 0, 0, 0, 0, 0, 0, 1, 0.7, 0]),
        new("Gamma", 300, 0.4, [0, 0, 0, 0, 0, 0, 0, 0, 0.5, 1]),
    ];
}

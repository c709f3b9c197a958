namespace ZalleRo.Client.Core.Config;

/// <summary>
/// Persisted audio/"layer" configuration.
/// </summary>
public sealed record AudioSettings
{
    /// <summary>0..1 master volume for the whole mixer.</summary>
    public double MasterVolume { get; init; } = 0.70;

    /// <summary>Whether the binaural (two-tone) layer is enabled.</summary>
    public bool BinauralEnabled { get; init; } = true;

    /// <summary>0..1 binaural layer level.</summary>
    public double BinauralVolume { get; init; } = 0.60;

    /// <summary>Whether the custom layer is enabled.</summary>
    public bool CustomEnabled { get; init; }

    /// <summary>0..1 custom layer level.</summary>
    public double CustomVolume { get; init; } = 0.50;

    /// <summary>Base tone in Hz (40–500).</summary>
    public double BaseHz { get; init; } = 200;

    /// <summary>Exactly 10 bar levels 0..1, default all zero/flat.</summary>
    public double[] BarLevels { get; init; } = new double[10];

    /// <summary>Filename of the loaded custom track ("" = none).</summary>
    public string SelectedFileName { get; init; } = "";

    /// <summary>Whether the mix auto-plays alongside the popup loop on Start.</summary>
    public bool AutoPlayWithPopups { get; init; } = true;

    /// <summary>Phase-rotation rate in Hz, 0..0.5 (0 = off).</summary>
    public double RotationRateHz { get; init; }

    /// <summary>
    /// Preferred output device number for the mixer. -1 = the default device.
    /// </summary>
    public int OutputDevice { get; init; } = -1;

    /// <summary>
    /// Each read builds a new record, so callers never share one BarLevels array.
    /// </summary>
    public static AudioSettings Default => new();
}

/// <summary>Clamps <see cref="AudioSettings"/> values to their valid ranges before apply.</summary>
public static class AudioSettingsClamp
{
    public const double MinBaseHz = 40;
    public const double MaxBaseHz = 500;
    public const double MaxRotationHz = 0.5;

    public static AudioSettings Apply(AudioSettings s)
    {
        // The result always has exactly 10 bars. A null source counts as empty, missing entries
        // become 0 and extra entries are dropped.
        var bars = new double[10];
        var source = s.BarLevels ?? Array.Empty<double>();
        for (var i = 0; i < 10; i++)
        {
            bars[i] = i < source.Length ? Math.Clamp(source[i], 0, 1) : 0;
        }

        // Volumes clamp to 0..1, BaseHz to 40..500 and rotation to 0..0.5. Any negative device
        // number collapses to -1, the default device.
        return s with
        {
            MasterVolume = Math.Clamp(s.MasterVolume, 0, 1),
            BinauralVolume = Math.Clamp(s.BinauralVolume, 0, 1),
            CustomVolume = Math.Clamp(s.CustomVolume, 0, 1),
            BaseHz = Math.Clamp(s.BaseHz, MinBaseHz, MaxBaseHz),
            RotationRateHz = Math.Clamp(s.RotationRateHz, 0, MaxRotationHz),
            OutputDevice = s.OutputDevice < 0 ? -1 : s.OutputDevice,
            BarLevels = bars,
        };
    }
}

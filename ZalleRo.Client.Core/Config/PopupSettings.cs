namespace ZalleRo.Client.Core.Config;

/// <summary>
/// Persisted popup configuration.
/// </summary>
public sealed record PopupSettings
{
    /// <summary>Popup side as a multiple of the 300 px base.</summary>
    public double SizeScale { get; init; } = 1.0;

    /// <summary>How long each popup stays on screen, in ms.</summary>
    public int OnScreenMs { get; init; } = 3000;

    /// <summary>Time between popups, in ms.</summary>
    public int IntervalMs { get; init; } = 500;

    /// <summary>Most popups on screen at once.</summary>
    public int MaxConcurrentPopups { get; init; } = 10;

    /// <summary>0..1 volume of the gift clicker sound.</summary>
    public double GiftSoundVolume { get; init; } = 0.5;

    /// <summary>-1 = all monitors, else the index of the one monitor popups appear on.</summary>
    public int PopupMonitor { get; init; } = -1;

    public static PopupSettings Default => new();
}

/// <summary>Clamps <see cref="PopupSettings"/> to <see cref="SafetyLimits"/> and the operator's caps.</summary>
public static class SettingsClamp
{
    /// <summary>
    /// A cap only tightens a bound: MinIntervalMs raises the interval floor, MaxSizeScale lowers the
    /// size ceiling and MaxConcurrentPopups lowers the count ceiling. Where a cap crosses a safety
    /// floor, the floor wins.
    /// </summary>
    public static PopupSettings Apply(PopupSettings s, GlobalCaps caps)
    {
        var intervalFloor = Math.Max(SafetyLimits.MinIntervalMs, caps.MinIntervalMs ?? 0);
        var sizeCeiling = Math.Min(SafetyLimits.MaxSizeScale, caps.MaxSizeScale ?? SafetyLimits.MaxSizeScale);
        var countCeiling = caps.MaxConcurrentPopups ?? int.MaxValue;

        return s with
        {
            IntervalMs = Math.Max(intervalFloor, s.IntervalMs),
            OnScreenMs = Math.Max(SafetyLimits.MinOnScreenMs, s.OnScreenMs),
            SizeScale = Math.Max(SafetyLimits.MinSizeScale, Math.Min(sizeCeiling, s.SizeScale)),
            MaxConcurrentPopups = Math.Max(SafetyLimits.MinConcurrentPopups, Math.Min(countCeiling, s.MaxConcurrentPopups)),
            GiftSoundVolume = Math.Clamp(s.GiftSoundVolume, 0, 1),
        };
    }
}

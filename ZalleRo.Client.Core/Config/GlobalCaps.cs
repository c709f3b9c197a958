namespace ZalleRo.Client.Core.Config;

/// <summary>
/// Ceilings applied to per-template popup settings.
/// </summary>
public sealed record GlobalCaps
{
    /// <summary>
    /// Every cap is optional; None leaves all three null.
    /// </summary>
    public int? MinIntervalMs { get; init; }
    public double? MaxSizeScale { get; init; }
    public int? MaxConcurrentPopups { get; init; }

    public static GlobalCaps None => new();
}

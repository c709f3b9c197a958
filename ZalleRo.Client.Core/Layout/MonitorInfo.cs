namespace ZalleRo.Client.Core.Layout;

/// <summary>
/// Pixel geometry of a single monitor. Pure value type; no WPF, Win32, or
/// Avalonia dependency.
///
/// `X`/`Y` are the origin, `Width`/`Height` the size. `DpiScale` is the
/// ratio DPI/96 — 1.0 at 100%, 1.5 at 150%.
/// </summary>
public readonly record struct MonitorInfo(
    double X,
    double Y,
    double Width,
    double Height,
    double DpiScale);

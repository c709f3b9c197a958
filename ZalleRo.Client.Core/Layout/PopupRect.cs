namespace ZalleRo.Client.Core.Layout;

/// <summary>
/// The resolved on-screen rectangle for a single popup card. Returned by
/// PlacementCalculator so the platform adapter can convert it to its own
/// coordinate system.
///
/// `X`/`Y` are the top-left corner in the same virtual-desktop space as the
/// input MonitorInfo list. Width and Height are the popup size the caller passed in.
///
/// Pure value type; no WPF, Win32, or Avalonia dependency.
/// </summary>
public readonly record struct PopupRect(
    double X,
    double Y,
    double Width,
    double Height);

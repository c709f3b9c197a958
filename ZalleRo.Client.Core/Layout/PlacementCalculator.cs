using ZalleRo.Client.Core.Random;

namespace ZalleRo.Client.Core.Layout;

/// <summary>
/// Picks a monitor and a random placement rectangle within it, confined to the
/// monitor's full bounds (not just the bottom strip).
///
/// Returns a rectangle confined to the chosen monitor's bounds; when the popup is
/// larger than the monitor on an axis, it is pinned to the monitor's origin on that
/// axis. The caller (platform adapter) converts the result to its native coordinate
/// system.
///
/// Uses the IRandomSource seam so placement is reproducible in tests.
/// </summary>
public sealed class PlacementCalculator(IRandomSource rng)
{
    public PopupRect Place(IReadOnlyList<MonitorInfo> monitors, double popupWidth, double popupHeight)
    {
        // With no monitors the popup goes at the origin, because indexing an empty list would
        // throw.
        if (monitors.Count == 0)
            return new PopupRect(0, 0, popupWidth, popupHeight);

        // Choose any monitor; the caller controls which monitors are in `monitors`.
        // Random pick distributes gifts across whatever set the caller chose.
        var monitor = monitors[rng.Next(0, monitors.Count)];

        // Confine to the full monitor area so popups spread across the whole screen.
        double availW = monitor.Width  - popupWidth;
        double availH = monitor.Height - popupHeight;

        // The offset is uniform in [0, avail). A 1920-wide monitor at X=0 with a 400-wide popup
        // gives left in [0, 1520), so the right edge stays within 1920.
        double left = availW <= 0 ? monitor.X : monitor.X + rng.NextDouble() * availW;
        double top  = availH <= 0 ? monitor.Y : monitor.Y + rng.NextDouble() * availH;

        return new PopupRect(left, top, popupWidth, popupHeight);
    }
}

/*
 * Builds one MonitorInfo per screen that WinForms reports, converting its pixel bounds into units
 * scaled by the monitor's effective DPI relative to 96.
 */
using System.Runtime.InteropServices;
using ZalleRo.Client.Core.Engine;
using ZalleRo.Client.Core.Layout;

namespace ZalleRo.Client.App.Platform;

/// <summary>Enumerates physical monitors via WinForms and resolves per-monitor DPI scale.</summary>
public sealed class WindowsMonitorProvider : IMonitorProvider
{
    private const uint MONITOR_DEFAULTTONEAREST = 2;

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(System.Drawing.Point pt, uint flags);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    public IReadOnlyList<MonitorInfo> GetMonitors()
    {
        var result = new List<MonitorInfo>();
        foreach (var screen in System.Windows.Forms.Screen.AllScreens)
        {
            // These are defaults for when the DPI lookup throws, giving a scale of 1 so bounds
            // stay in pixels.
            uint dpiX = 96, dpiY = 96;
            try
            {
                // A point one pixel inside the screen's top-left corner identifies its monitor
                // handle, and the nearest monitor is chosen if the point falls outside all
                // monitors.
                var monitor = MonitorFromPoint(
                    new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1),
                    MONITOR_DEFAULTTONEAREST);
                GetDpiForMonitor(monitor, 0 /* MDT_EFFECTIVE_DPI */, out dpiX, out dpiY);
            }
            catch { }

            // Only the horizontal DPI is used for both axes: for example, 144 dpi gives a scale of
            // 1.5, so a 2880-pixel-wide screen becomes 1920 wide.
            double scale = dpiX / 96.0;
            result.Add(new MonitorInfo(
                screen.Bounds.Left / scale,
                screen.Bounds.Top / scale,
                screen.Bounds.Width / scale,
                screen.Bounds.Height / scale,
                scale));
        }
        return result;
    }
}

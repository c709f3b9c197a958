/*
 * Supplies the list of monitors as Layout.MonitorInfo values.
 */
namespace ZalleRo.Client.Core.Engine;

public interface IMonitorProvider
{
    IReadOnlyList<Layout.MonitorInfo> GetMonitors();
}

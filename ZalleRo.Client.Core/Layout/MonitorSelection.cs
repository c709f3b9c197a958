namespace ZalleRo.Client.Core.Layout;

/// <summary>
/// Resolves a monitor-selection setting into the list of monitors that popups
/// should be confined to. Pure; kept apart from PlacementCalculator so the
/// branching is reachable by tests without invoking random placement math.
///
/// `selection` is an index into the monitors list; a valid index yields just that
/// monitor. Any out-of-range value (including negatives) falls back to the full
/// monitor list — defensive for a stale config pointing at a monitor that no
/// longer exists.
/// </summary>
public static class MonitorSelection
{
    public static IReadOnlyList<MonitorInfo> Resolve(IReadOnlyList<MonitorInfo> all, int selection)
    {
        // A valid index gets a new one-item list. Otherwise the caller's own list comes back, and
        // it may be empty.
        if (selection >= 0 && selection < all.Count) return [all[selection]];
        return all;
    }
}

/*
 * Tests popup placement within monitors, the fallback in monitor selection, and the burst timer.
 * It uses a clock the test sets and a random source that always returns the top of each range.
 */
using ZalleRo.Client.Core.Engine;
using ZalleRo.Client.Core.Layout;
using ZalleRo.Client.Core.Random;
using ZalleRo.Client.Core.Time;

namespace ZalleRo.Tests;

public class EngineAndLayoutTests
{
    private sealed class ManualClock : IClock
    {
        public long NowMs { get; set; }
    }

    /// <summary>Always picks the last monitor and the far end of each range.</summary>
    private sealed class HighRandom : IRandomSource
    {
        public int Next(int minInclusive, int maxExclusive) => maxExclusive - 1;
        public double NextDouble() => 0.999;
    }

    /// <summary>
    /// Left lies at negative X, so placement on it only passes if the monitor's origin is added.
    /// </summary>
    private static readonly MonitorInfo Left = new(-1280, 0, 1280, 1024, 1);
    private static readonly MonitorInfo Main = new(0, 0, 1920, 1080, 1.5);

    [Fact]
    public void PlacementStaysInsideTheSelectedMonitorAndPinsLargerPopupsToItsOrigin()
    {
        var placement = new PlacementCalculator(new HighRandom());
        var rect = placement.Place(MonitorSelection.Resolve([Left, Main], 0), 400, 300);
        // Index 0 selects Left. X = -1280 + 0.999 × (1280 − 400) = -400.88, which is the free
        // width scaled by the random fraction.
        Assert.Equal(Left.X + 0.999 * (1280 - 400), rect.X, 6);
        Assert.InRange(rect.Y + rect.Height, 0, Left.Height);

        // A popup 2000 wide does not fit in 1280, so it is pinned to the monitor's X and keeps its
        // own width.
        var pinned = placement.Place([Left], 2000, 300);
        Assert.Equal((Left.X, 2000.0), (pinned.X, pinned.Width));
        // With no monitors the popup gets the origin and its requested size.
        Assert.Equal(new PopupRect(0, 0, 50, 50), placement.Place([], 50, 50));
    }

    [Fact]
    public void MonitorSelectionFallsBackToAllMonitors()
    {
        IReadOnlyList<MonitorInfo> all = [Left, Main];
        Assert.Equal([Main], MonitorSelection.Resolve(all, 1));
        // An index of -1 and the out-of-range 2 both return the very same list instance.
        Assert.Same(all, MonitorSelection.Resolve(all, -1));
        Assert.Same(all, MonitorSelection.Resolve(all, 2));
    }

    [Fact]
    public void BurstTriggersOnlyExtendAndStopEndsAtOnce()
    {
        var clock = new ManualClock { NowMs = 1000 };
        var burst = new BurstController(clock);
        Assert.False(burst.IsActive);

        // Each trigger counts from now, so the end is 1000 + 5000 = 6000; the shorter trigger
        // would end at 2000 and does not pull that back.
        burst.Trigger(5000);
        burst.Trigger(1000);
        Assert.Equal(6000, burst.ActiveUntilMs);
        clock.NowMs = 5999;
        Assert.True(burst.IsActive);
        clock.NowMs = 6000;
        // The end time is exclusive: the burst is active at 5999 and over at 6000.
        Assert.False(burst.IsActive);

        burst.StartIndefinite();
        burst.Trigger(10);
        // An indefinite burst sets the end to long.MaxValue, and later triggers cannot lower it;
        // Stop ends the burst at once.
        Assert.Equal(long.MaxValue, burst.ActiveUntilMs);
        burst.Stop();
        Assert.False(burst.IsActive);
    }
}

/*
 * Drives PopupEngine with a fake surface, fixed monitors and a real FileImageCache, and also tests
 * ShuffleBag and SettingsClamp. The engine test checks that nothing shows before StartCycle. It
 * checks that ticks stop adding popups once MaxConcurrentPopups are visible and that popups land
 * on the chosen monitor at the scaled size. It also checks that Stop closes everything.
 */
using ZalleRo.Client.Core.Cache;
using ZalleRo.Client.Core.Config;
using ZalleRo.Client.Core.Engine;
using ZalleRo.Client.Core.Layout;
using ZalleRo.Client.Core.Random;
using ZalleRo.Client.Core.Time;

namespace ZalleRo.Tests;

public class PopupLoopTests
{
    private sealed class FakeSurface : IPopupSurface
    {
        /// <summary>
        /// Shown records every call. VisibleCount goes up here and is only zeroed by CloseAll, so
        /// popups never expire in this test and the engine's limit is reached.
        /// </summary>
        public List<(string Path, PopupRect Rect, int OnScreenMs)> Shown { get; } = new();
        public int VisibleCount { get; set; }
        public void ShowPopup(string imagePath, PopupRect rect, int onScreenMs)
        {
            Shown.Add((imagePath, rect, onScreenMs));
            VisibleCount++;
        }
        public void CloseAll() => VisibleCount = 0;
    }

    private sealed class Monitors(params MonitorInfo[] all) : IMonitorProvider
    {
        public IReadOnlyList<MonitorInfo> GetMonitors() => all;
    }

    /// <summary>Counts up from 0, so draws and shuffles are predictable.</summary>
    private sealed class CountingRandom : IRandomSource
    {
        private int _n;
        /// <summary>
        /// Successive calls give min, min+1 and so on, wrapping at the range width; for the range
        /// 0..3 that is 0, 1, 2, 0.
        /// </summary>
        public int Next(int minInclusive, int maxExclusive) => minInclusive + _n++ % (maxExclusive - minInclusive);
        public double NextDouble() => 0.5;
    }

    [Fact]
    public void StartedLoopShowsImagesInsideTheChosenMonitorHoldsWhenFullAndStopClosesAll()
    {
        using var dir = new TempDir();
        File.WriteAllText(dir.File("a.png"), "");
        File.WriteAllText(dir.File("b.jpg"), "");
        File.WriteAllText(dir.File("notes.txt"), "");
        var random = new SystemRandomSource();
        var surface = new FakeSurface();
        var second = new MonitorInfo(1920, 0, 1280, 1024, 1);
        var engine = new PopupEngine(new BurstController(new SystemClock()), new FileImageCache(dir.Path, random),
            new PlacementCalculator(random), new Monitors(new MonitorInfo(0, 0, 1920, 1080, 1), second), surface,
            new ShuffleBag(random));
        // PopupMonitor 1 selects the second monitor, and the width of 600 checked below rests on
        // SizeScale 2. With GlobalCaps.None only the clamp's own floors and ceilings apply.
        engine.UpdateSettings(PopupSettings.Default with { MaxConcurrentPopups = 2, PopupMonitor = 1, SizeScale = 2 }, GlobalCaps.None);

        engine.Tick();
        // A tick before StartCycle shows nothing.
        Assert.Empty(surface.Shown);

        engine.StartCycle();
        engine.Tick();
        engine.Tick();
        engine.Tick();

        // The third tick adds no popup, because two are already visible, which is the limit.
        Assert.Equal(2, surface.Shown.Count);
        // Each image is shown once and notes.txt never is; Order makes the check independent of
        // draw order.
        Assert.Equal(new[] { dir.File("a.png"), dir.File("b.jpg") }, surface.Shown.Select(s => s.Path).Order());
        foreach (var (_, rect, _) in surface.Shown)
        {
            Assert.Equal(600, rect.Width);
            // Each popup lies wholly inside the second monitor, not merely starting on it.
            Assert.InRange(rect.X, second.X, second.X + second.Width - rect.Width);
            Assert.InRange(rect.Y, second.Y, second.Y + second.Height - rect.Height);
        }

        engine.Stop();
        Assert.Equal(0, surface.VisibleCount);
        // Stop closes every popup and ends the cycle.
        Assert.False(engine.IsActive);
    }

    [Fact]
    public void ShuffleBagDrawsEachImageOncePerRoundThenStartsANewRound()
    {
        var bag = new ShuffleBag(new CountingRandom());
        // A bag that was never filled gives null.
        Assert.Null(bag.Next());

        bag.Reset(["a", "b", "c"]);
        var first = new[] { bag.Next(), bag.Next(), bag.Next() };
        // Each round of three draws gives every item once, even with the predictable random
        // source.
        var second = new[] { bag.Next(), bag.Next(), bag.Next() };
        Assert.Equal(new[] { "a", "b", "c" }, first.Order());
        Assert.Equal(new[] { "a", "b", "c" }, second.Order());

        bag.Reset([]);
        // Resetting to an empty list gives null again.
        Assert.Null(bag.Next());
    }

    [Fact]
    public void SettingsClampAppliesSafetyFloorsAndOnlyTightensWithCaps()
    {
        var wild = new PopupSettings
        {
            SizeScale = 9, OnScreenMs = 5, IntervalMs = 0, MaxConcurrentPopups = 0, GiftSoundVolume = 4, PopupMonitor = 3,
        };
        // SizeScale 9 drops to 3.0, OnScreenMs 5 rises to 100, IntervalMs 0 to 10,
        // MaxConcurrentPopups 0 to 1, volume 4 drops to 1.0, and monitor 3 is kept.
        var floors = SettingsClamp.Apply(wild, GlobalCaps.None);
        Assert.Equal((3.0, 100, 10, 1, 1.0, 3),
            (floors.SizeScale, floors.OnScreenMs, floors.IntervalMs, floors.MaxConcurrentPopups, floors.GiftSoundVolume, floors.PopupMonitor));

        // No maxima beyond the size ceiling without caps.
        var big = SettingsClamp.Apply(wild with { IntervalMs = 90_000, OnScreenMs = 90_000, MaxConcurrentPopups = 500, SizeScale = 0.1, GiftSoundVolume = -1 }, GlobalCaps.None);
        // Without caps, large timings and counts are kept, SizeScale 0.1 rises to MinSizeScale,
        // and a volume of -1 becomes 0.
        Assert.Equal((SafetyLimits.MinSizeScale, 90_000, 90_000, 500, 0.0), (big.SizeScale, big.OnScreenMs, big.IntervalMs, big.MaxConcurrentPopups, big.GiftSoundVolume));

        var caps = new GlobalCaps { MinIntervalMs = 250, MaxSizeScale = 1.5, MaxConcurrentPopups = 5 };
        var capped = SettingsClamp.Apply(wild with { IntervalMs = 100, SizeScale = 2, MaxConcurrentPopups = 20 }, caps);
        // The caps raise the interval to 250 and lower the size to 1.5 and the count to 5.
        Assert.Equal((250, 1.5, 5), (capped.IntervalMs, capped.SizeScale, capped.MaxConcurrentPopups));

        // Caps never loosen: values already inside them are kept.
        var inside = SettingsClamp.Apply(wild with { IntervalMs = 1000, SizeScale = 1, MaxConcurrentPopups = 3 }, caps);
        Assert.Equal((1000, 1.0, 3), (inside.IntervalMs, inside.SizeScale, inside.MaxConcurrentPopups));
    }
}

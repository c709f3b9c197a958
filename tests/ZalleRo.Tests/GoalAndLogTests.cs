/*
 * Tests GoalTracker's tiered goal and its stats snapshot, ActivityLog's filling of templates, and
 * the decider that logs each connection change once.
 */
using ZalleRo.Client.Core.Goal;
using ZalleRo.Client.Core.Log;
using ZalleRo.Shared;

namespace ZalleRo.Tests;

public class GoalAndLogTests
{
    private static readonly DateTimeOffset NinePm = new(2026, 1, 2, 21, 5, 0, TimeSpan.Zero);

    /// <summary>
    /// Builds the log from a LogTemplates value, with the clock frozen at 21:05 UTC, so every line
    /// starts with "9:05 PM".
    /// </summary>
    private static ActivityLog Log(LogTemplates t) => new(
        new LogTemplateSet(t.Gift, t.DashboardStart, t.LocalStart, t.LocalStop, t.OperatorStop, t.GoalReset, t.Connected, t.Disconnected, t.MonthlyReset),
        () => NinePm);

    [Theory]
    [InlineData(0, 10_000)]
    [InlineData(9_999, 10_000)]
    [InlineData(10_000, 25_000)]
    [InlineData(450_000, 500_000)]
    [InlineData(500_000, 600_000)]
    [InlineData(612_345, 700_000)]
    [InlineData(-50, 10_000)]
    public void GoalIsTheFirstTierAboveTheTotalThenEveryThousandDollars(long total, long goal)
        => Assert.Equal(goal, GoalTracker.GoalCentsFor(total));

    [Fact]
    public void StatsGiveFloatsOnlyOnARiseAndResetOnlyAfterAPositiveTotal()
    {
        var goal = new GoalTracker();
        // A first update at 0 gives no float, a goal of $100.00 and a progress of 0.
        var first = goal.Apply(0, "", null);
        Assert.Equal(("$0.00", "$100.00", 0.0, "No gifts yet", (long?)null, false),
            (first.TotalText, first.GoalText, first.Progress, first.LastGifterText, first.FloatCents, first.GoalWasReset));

        // The rise from 0 to 5,000 gives a FloatCents of 5,000 and a progress of 5,000 / 10,000 =
        // 0.5. A blank gifter shows as Anonymous, and a null amount shows as $0.00.
        var rise = goal.Apply(5_000, " ", null);
        Assert.Equal((5_000L, 0.5, "Anonymous — $0.00"), (rise.FloatCents, rise.Progress, rise.LastGifterText));
        // An unchanged total gives no float.
        Assert.Null(goal.Apply(5_000, "Ana", 2500).FloatCents);
        var drop = goal.Apply(4_000, "Ana", 2500);
        // A drop gives no float and does not count as a reset.
        Assert.Equal(((long?)null, false, "Ana — $25.00"), (drop.FloatCents, drop.GoalWasReset, drop.LastGifterText));

        // A reset is reported only when the total falls to 0 from a positive value; a second 0
        // gives false.
        Assert.True(goal.Apply(0, "Ana", 2500).GoalWasReset);
        Assert.False(goal.Apply(0, "", null).GoalWasReset);
        // Money formats cents with thousands separators and two decimals.
        Assert.Equal("$1,234,567.89", GoalTracker.Money(123_456_789));
    }

    [Fact]
    public void ActivityLogFillsPlaceholdersAndSwitchesBlankTemplatesOff()
    {
        var log = Log(LogTemplates.Default);
        // 2500 ms shows as "2.5" seconds and 3000 ms as "3"; a blank user becomes Anonymous.
        Assert.Equal("9:05 PM  Ana gifted Flowers for $25.00. Popups started for 2.5 seconds.", log.Gift("Ana", "Flowers", 2500, 2500));
        Assert.EndsWith("Anonymous gifted Flowers for $25.00. Popups started for 3 seconds.", log.Gift("  ", "Flowers", 2500, 3000));
        Assert.Equal("9:05 PM  Popups started.", log.LocalStart());

        // {user} is filled every time it appears. The empty and whitespace templates switch off
        // DashboardStart and LocalStart.
        log.UpdateTemplates(new LogTemplateSet("{user}/{user} {seconds}s", "", " ", "x", "x", "x", "x", "x", "x"));
        // 400 ms shows as "0.4".
        Assert.Equal("9:05 PM  Bo/Bo 0.4s", log.Gift("Bo", "Rose", 100, 400));
        Assert.Null(log.DashboardStart());
        Assert.Null(log.LocalStart());
        // A blank Gift template makes Gift return null.
        Assert.Null(Log(LogTemplates.Default with { Gift = "" }).Gift("Ana", "Flowers", 1, 1));
    }

    [Fact]
    public void ConnectionLinesAreLoggedOncePerTransition()
    {
        var decider = new ConnectionLineDecider();
        // Only entering or leaving exactly "Connected" gives a line. Repeats give nothing,
        // "Reconnecting…" gives Disconnected once, and lowercase "connected" counts as not
        // connected, so the "Connected" that follows logs again.
        Assert.Equal(ConnectionLineDecider.Line.None, decider.Observe("Connecting…"));
        Assert.Equal(ConnectionLineDecider.Line.Connected, decider.Observe("Connected"));
        Assert.Equal(ConnectionLineDecider.Line.None, decider.Observe("Connected"));
        Assert.Equal(ConnectionLineDecider.Line.Disconnected, decider.Observe("Reconnecting…"));
        Assert.Equal(ConnectionLineDecider.Line.None, decider.Observe("Offline — retrying"));
        Assert.Equal(ConnectionLineDecider.Line.None, decider.Observe("connected"));
        Assert.Equal(ConnectionLineDecider.Line.Connected, decider.Observe("Connected"));
    }
}

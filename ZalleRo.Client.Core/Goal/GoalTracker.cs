using System.Globalization;

namespace ZalleRo.Client.Core.Goal;

/// <summary>
/// Donation-goal ladder + change detection → <see cref="GoalDisplay"/>.
/// Pure — no IO, no network — so it is fully unit-testable.
/// </summary>
public sealed class GoalTracker
{
    /// <summary>The ladder: 10k, 25k, 50k, 75k, 100k, 150k, 200k,
    /// 250k, 300k, 400k, 500k (cents), then every +$1,000 above 500k.</summary>
    private static readonly long[] TierCents =
    {
        10_000, 25_000, 50_000, 75_000, 100_000, 150_000,
        200_000, 250_000, 300_000, 400_000, 500_000,
    };

    private const long StepCentsAfterLadder = 100_000; // every +$1,000

    private long? _lastTotal;

    /// <summary>The goal cents for a running total = the first ladder tier above it.</summary>
    public static long GoalCentsFor(long totalCents)
    {
        foreach (var tier in TierCents)
        {
            if (tier > totalCents)
            {
                return tier;
            }
        }

        // Past the ladder the goal rounds up to the next multiple of 100,000 strictly above the
        // total: 500,000 gives 600,000 and 612,345 gives 700,000.
        return (totalCents / StepCentsAfterLadder + 1) * StepCentsAfterLadder;
    }

    public GoalDisplay Apply(long totalCents, string lastGifter, long? lastGiftCents)
    {
        // A float is reported only when the total rose. The first poll, an unchanged total or a
        // drop all give null.
        var floatCents = _lastTotal.HasValue && totalCents > _lastTotal.Value
            ? totalCents - _lastTotal.Value
            : (long?)null;

        // A reset needs an earlier positive total, so a first poll at zero is not a reset.
        var goalWasReset = _lastTotal.HasValue && _lastTotal.Value > 0 && totalCents == 0;

        _lastTotal = totalCents;

        var goal = GoalCentsFor(totalCents);
        // A negative total still gets the first tier as goal; the clamp then pins progress to 0.
        var progress = goal <= 0 ? 0 : Math.Clamp(totalCents / (double)goal, 0, 1);

        var totalText = Money(totalCents);
        var goalText = Money(goal);
        // At zero the gifter and amount are ignored. Otherwise a missing amount shows as $0.00.
        var lastText = totalCents == 0
            ? "No gifts yet"
            : (string.IsNullOrWhiteSpace(lastGifter) ? "Anonymous" : lastGifter) + " — " +
              Money(lastGiftCents ?? 0);

        return new GoalDisplay(totalText, goalText, progress, lastText, floatCents, goalWasReset);
    }

    public static string Money(long cents)
        => "$" + (cents / 100d).ToString("N2", CultureInfo.InvariantCulture);
}

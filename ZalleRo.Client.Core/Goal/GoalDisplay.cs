namespace ZalleRo.Client.Core.Goal;

/// <summary>
/// Plain-text rendering of a donation-goal snapshot for the in-panel Goal block.
/// All four strings and the bar fraction are pure math outputs, so they can be
/// unit-tested without a running panel.
///
/// <para><b>Ladder:</b> {10k,25k,50k,75k,100k,150k,200k,250k,300k,400k,500k} cents,
/// then every +100k.</para>
/// </summary>
public sealed record GoalDisplay(
    string TotalText,
    string GoalText,
    double Progress,        // 0..1 (clamped)
    string LastGifterText,
    long? FloatCents,       // delta from the previous poll; null on the first poll
    bool GoalWasReset);     // true when the campaign total dropped to zero

/*
 * Holds the activity-log message texts, each with a built-in default string that an object
 * initializer can replace when the record is created.
 */
namespace ZalleRo.Shared;

/// <summary>The activity-log message templates (config-driven, {placeholders}).</summary>
public sealed record LogTemplates
{
    /// <summary>
    /// Gift is the only template here with placeholders: {user}, {gift}, {amount} and {seconds}.
    /// </summary>
    public string Gift { get; init; } = "{user} gifted {gift} for {amount}. Popups started for {seconds} seconds.";
    public string DashboardStart { get; init; } = "Miss Lanveria is starting popups";
    public string LocalStart { get; init; } = "Popups started.";
    public string LocalStop { get; init; } = "Popups stopped.";
    public string OperatorStop { get; init; } = "Miss Lanveria stopped the popups";
    public string GoalReset { get; init; } = "Miss Lanveria reset the goal";
    public string Connected { get; init; } = "Connected to ZalleRo";
    public string Disconnected { get; init; } = "Lost connection — reconnecting…";
    public string MonthlyReset { get; init; } = "A new month begins — the goal resets!";

    /// <summary>
    /// Returns a fresh instance on each access, holding every built-in default.
    /// </summary>
    public static LogTemplates Default => new();
}

using System.Globalization;
using ZalleRo.Client.Core.Goal;

namespace ZalleRo.Client.Core.Log;

public sealed record LogTemplateSet(
    string Gift,
    string DashboardStart,
    string LocalStart,
    string LocalStop,
    string OperatorStop,
    string GoalReset,
    string Connected,
    string Disconnected,
    string MonthlyReset);

/// <summary>
/// Timestamp + gift-template formatting for the ticker's Activity log.
/// Pure: the clock is injected (`now` func) so this is deterministic in tests and WPF-free.
/// Returns formatted text or null when the feature/template is disabled — the caller
/// (Window) owns the TextBox and auto-scroll, so this stays UI-agnostic.
/// </summary>
public sealed class ActivityLog
{
    private LogTemplateSet _templates;
    private readonly Func<DateTimeOffset> _now;

    public ActivityLog(LogTemplateSet templates, Func<DateTimeOffset>? now = null)
    {
        _templates = templates;
        _now = now ?? (() => DateTimeOffset.Now);
    }

    /// <summary>Swap templates in-session so operator edits apply with no restart.</summary>
    public void UpdateTemplates(LogTemplateSet templates) => _templates = templates;

    /// <summary>
    /// Null when the gift template is blank. A null or whitespace gifter shows as Anonymous. A
    /// burstMs of 2500 renders {seconds} as 2.5, and 3000 as 3.
    /// </summary>
    public string? Gift(string? gifter, string item, long amountCents, int burstMs)
    {
        if (string.IsNullOrWhiteSpace(_templates.Gift)) return null;
        string u = string.IsNullOrWhiteSpace(gifter) ? "Anonymous" : gifter;
        // Each placeholder that appears is replaced at every occurrence; a placeholder missing
        // from the template is simply not used.
        string body = _templates.Gift
            .Replace("{user}", u)
            .Replace("{gift}", item)
            .Replace("{amount}", GoalTracker.Money(amountCents))
            .Replace("{seconds}", (burstMs / 1000.0).ToString("0.#", CultureInfo.InvariantCulture));
        return Prefix(body);
    }

    public string? DashboardStart() => Line(_templates.DashboardStart);
    public string? LocalStart() => Line(_templates.LocalStart);
    public string? LocalStop() => Line(_templates.LocalStop);
    public string? OperatorStop() => Line(_templates.OperatorStop);
    public string? GoalReset() => Line(_templates.GoalReset);
    public string? Connected() => Line(_templates.Connected);
    public string? Disconnected() => Line(_templates.Disconnected);
    public string? MonthlyReset() => Line(_templates.MonthlyReset);

    /// <summary>
    /// A blank or whitespace template switches that line off, so the caller gets null and writes
    /// nothing.
    /// </summary>
    private string? Line(string? template) =>
        string.IsNullOrWhiteSpace(template) ? null : Prefix(template);

    /// <summary>
    /// Invariant culture gives a time like 9:05 PM on any locale, followed by two spaces and the
    /// body.
    /// </summary>
    private string Prefix(string body) => _now().ToString("h:mm tt", CultureInfo.InvariantCulture) + "  " + body;
}

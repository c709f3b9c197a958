using ZalleRo.Shared;

namespace ZalleRo.Server;

/// <summary>
/// The stand-in's memory: one claim per client and per username, a spending limit and a spent
/// total per client, and the last caps, stats and templates the operator sent.
/// </summary>
public sealed class ServerState(IReadOnlyList<GiftItemInfo> items)
{
    private readonly object _lock = new();
    private readonly Dictionary<string, ThroneClaim> _claims = new();
    private readonly Dictionary<string, long> _limits = new();
    private readonly Dictionary<string, long> _spent = new();

    public IReadOnlyList<GiftItemInfo> Items => items;
    public CapsDto? Caps { get; set; }
    public GiftStats? Stats { get; set; }
    public LogTemplates? Templates { get; set; }

    public ThroneClaim? GetClaim(string clientId)
    {
        lock (_lock) return _claims.GetValueOrDefault(clientId);
    }

    public ClaimResult Claim(string clientId, string username)
    {
        username = username.Trim();
        lock (_lock)
        {
            if (_claims.TryGetValue(clientId, out var mine))
                return new ClaimResult(SameName(mine, username) ? "Success" : "YouAlreadyHaveClaim");
            if (_claims.Values.Any(c => SameName(c, username)))
                return new ClaimResult("AlreadyClaimed");
            _claims[clientId] = new ThroneClaim(username, 0);
            return new ClaimResult("Success");
        }
    }

    public bool Unclaim(string clientId)
    {
        lock (_lock) return _claims.Remove(clientId);
    }

    public SpendingLimitInfo GetLimit(string clientId)
    {
        lock (_lock) return new SpendingLimitInfo(_limits.GetValueOrDefault(clientId), _spent.GetValueOrDefault(clientId), null, null);
    }

    /// <summary>The last value set wins; 0 means no limit.</summary>
    public SpendingLimitInfo SetLimit(string clientId, long limitCents)
    {
        lock (_lock) _limits[clientId] = limitCents;
        return GetLimit(clientId);
    }

    /// <summary>
    /// Approves only while a limit is set and the spent total plus this batch stays within it;
    /// an approved batch counts as spent and as gifted on the client's claim.
    /// </summary>
    public BatchApproval Approve(string clientId, string itemName, int count, long totalCents)
    {
        lock (_lock)
        {
            var limit = _limits.GetValueOrDefault(clientId);
            if (limit <= 0)
                return new BatchApproval("Denied", "Set a spending limit before making purchases.");
            var spent = _spent.GetValueOrDefault(clientId);
            if (spent + totalCents > limit)
                return new BatchApproval("Denied", $"{count} × {itemName} would take you past your limit: ${(limit - spent) / 100.0:F2} remains.");

            _spent[clientId] = spent + totalCents;
            if (_claims.TryGetValue(clientId, out var claim))
                _claims[clientId] = claim with { TotalGiftedCents = claim.TotalGiftedCents + totalCents };
            return new BatchApproval("Approved", null);
        }
    }

    private static bool SameName(ThroneClaim claim, string username)
        => string.Equals(claim.ThroneUsername, username, StringComparison.OrdinalIgnoreCase);
}

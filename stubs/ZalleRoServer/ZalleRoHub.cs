/*
 * Hub methods delegate to ServerState keyed by the clientId query value, falling back to the
 * connection id. New connections are sent the stored caps, stats and templates.
 */
using Microsoft.AspNetCore.SignalR;
using ZalleRo.Shared;

namespace ZalleRo.Server;

/// <summary>
/// The stand-in's hub. Clients are known by their clientId query value.
/// </summary>
public sealed class ZalleRoHub(ServerState state) : Hub
{
    private string ClientId
    {
        get
        {
            var id = Context.GetHttpContext()?.Request.Query["clientId"].ToString();
            return string.IsNullOrEmpty(id) ? Context.ConnectionId : id;
        }
    }

    /// <summary>A client that connects gets the last caps, stats and templates sent.</summary>
    public override async Task OnConnectedAsync()
    {
        if (state.Caps is { } caps) await Clients.Caller.SendAsync("ConfigUpdate", new ConfigUpdate(caps));
        if (state.Stats is { } stats) await Clients.Caller.SendAsync("GiftStats", stats);
        if (state.Templates is { } templates) await Clients.Caller.SendAsync("LogTemplates", templates);
        await base.OnConnectedAsync();
    }

    public ThroneClaim? GetMyClaim() => state.GetClaim(ClientId);

    public ClaimResult ClaimThrone(string throneUsername) => state.Claim(ClientId, throneUsername);

    public ClaimResult ClaimThroneVerified(string throneUsername, string throneUserId) => state.Claim(ClientId, throneUsername);

    public bool UnclaimThrone() => state.Unclaim(ClientId);

    public SpendingLimitInfo GetSpendingLimit() => state.GetLimit(ClientId);

    public SpendingLimitInfo SetSpendingLimit(long limitCents) => state.SetLimit(ClientId, limitCents);

    public IReadOnlyList<GiftItemInfo> GetGiftItems() => state.Items;

    public BatchApproval RequestBatchApproval(string itemName, int count, long totalCents)
        => state.Approve(ClientId, itemName, count, totalCents);
}

using System.Net.Http.Json;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using ZalleRo.Client.App.Server;
using ZalleRo.Server;
using ZalleRo.Shared;

namespace ZalleRo.Tests;

public class ServerConnectionTests
{
    /// <summary>
    /// Upper bound for each Next read, so a missing event fails the test instead of hanging.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    [Fact]
    public async Task OperatorMessagesReachTheirCallbacksAndHubCallsAreAnswered()
    {
        // Port 0 lets the OS choose a free port; Urls then reports the address actually bound.
        await using var server = StandInServer.Build(["--urls", "http://127.0.0.1:0"]);
        await server.StartAsync();
        var baseUrl = server.Urls.First();

        // Unbounded, so TryWrite in Record always succeeds and no event is dropped.
        var events = Channel.CreateUnbounded<object>();
        void Record(object e) => events.Writer.TryWrite(e);
        var clientId = Guid.NewGuid().ToString();
        var connection = new ServerConnection(baseUrl + "/hub", clientId,
            onGift: (ms, gift) => Record((ms, gift)),
            onCaps: Record,
            onStop: () => Record("stop"),
            onStatus: st => Record("status:" + st),
            onStats: Record,
            onTemplates: Record);
        await using var hub = connection.Connection;

        // Not awaited, so the Connecting status can be read while the connection is still
        // starting.
        _ = connection.StartAsync();
        Assert.Equal("status:Connecting…", await Next());
        Assert.Equal("status:Connected", await Next());

        using var http = new HttpClient { BaseAddress = new Uri(baseUrl) };
        var gift = new GiftInfo("Ana", "Flowers", 2500);
        await http.PostAsJsonAsync("/operator/gift", new GiftTrigger(4000, gift));
        Assert.Equal((4000, (GiftInfo?)gift), await Next());
        // A trigger with no gift must reach the callback as a null GiftInfo.
        await http.PostAsJsonAsync("/operator/gift", new GiftTrigger(1500));
        Assert.Equal((1500, (GiftInfo?)null), await Next());

        var caps = new CapsDto { MinIntervalMs = 50, MaxConcurrentPopups = 4 };
        await http.PostAsJsonAsync("/operator/caps", caps);
        Assert.Equal(caps, await Next());
        await http.PostAsync("/operator/stop", null);
        Assert.Equal("stop", await Next());
        var stats = new GiftStats(12_345, "USD", "Ana", 2500);
        await http.PostAsJsonAsync("/operator/stats", stats);
        Assert.Equal(stats, await Next());
        var templates = LogTemplates.Default with { LocalStart = "Go!" };
        await http.PostAsJsonAsync("/operator/templates", templates);
        Assert.Equal(templates, await Next());

        var items = await hub.InvokeAsync<IReadOnlyList<GiftItemInfo>>("GetGiftItems");
        Assert.Contains(new GiftItemInfo("Flowers", 2500), items);

        // The server knows the client by its id: a second connection with the same id sees its claim.
        Assert.Equal("Success", (await hub.InvokeAsync<ClaimResult>("ClaimThrone", "ana")).Status);
        // No-op callbacks, because only the hub call matters for this connection; its start is
        // awaited before invoking.
        var again = new ServerConnection(baseUrl + "/hub", clientId, (_, _) => { }, _ => { }, () => { }, _ => { }, _ => { }, _ => { });
        await using var hub2 = again.Connection;
        await again.StartAsync();
        Assert.Equal("ana", (await hub2.InvokeAsync<ThroneClaim?>("GetMyClaim"))?.ThroneUsername);

        async Task<object> Next()
        {
            // When Wait elapses, ReadAsync throws OperationCanceledException, which fails the
            // test.
            using var timeout = new CancellationTokenSource(Wait);
            return await events.Reader.ReadAsync(timeout.Token);
        }
    }
}

using Microsoft.AspNetCore.SignalR.Client;
using ZalleRo.Shared;

namespace ZalleRo.Client.App.Server;

/// <summary>
/// The client's SignalR connection to the server hub. Server messages go to the callbacks, and
/// the status line gets exactly "Connected" while connected. A failed start, or a connection
/// that automatic reconnect gave up on, is retried every 10 s without end; nothing is thrown
/// into the caller.
/// </summary>
public sealed class ServerConnection
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(10);

    private readonly Action<string> _onStatus;

    public HubConnection Connection { get; }

    public ServerConnection(string url, string clientId,
        Action<int, GiftInfo?> onGift,
        Action<CapsDto> onCaps,
        Action onStop,
        Action<string> onStatus,
        Action<GiftStats> onStats,
        Action<LogTemplates> onTemplates)
    {
        _onStatus = onStatus;
        // The server keys claims and spending limits by this id.
        var separator = url.Contains('?') ? "&" : "?";
        Connection = new HubConnectionBuilder()
            .WithUrl(url + separator + "clientId=" + Uri.EscapeDataString(clientId))
            .WithAutomaticReconnect()
            .Build();

        Connection.On<GiftTrigger>("GiftTrigger", t => onGift(t.BurstMs, t.Gift));
        Connection.On<ConfigUpdate>("ConfigUpdate", u => onCaps(u.Caps));
        Connection.On<Stop>("Stop", _ => onStop());
        Connection.On("GiftStats", onStats);
        Connection.On("LogTemplates", onTemplates);

        Connection.Reconnecting += _ => { onStatus("Reconnecting…"); return Task.CompletedTask; };
        Connection.Reconnected += _ => { onStatus("Connected"); return Task.CompletedTask; };
        // Automatic reconnect gave up: fall back to the endless start loop.
        Connection.Closed += error =>
        {
            onStatus("Offline — retrying");
            _ = StartAsync();
            return Task.CompletedTask;
        };
    }

    public async Task StartAsync()
    {
        while (true)
        {
            _onStatus("Connecting…");
            try
            {
                await Connection.StartAsync();
                _onStatus("Connected");
                return;
            }
            catch
            {
                _onStatus("Offline — retrying");
            }
            await Task.Delay(RetryDelay);
        }
    }
}

/*
 * Builds a web app with a SignalR hub at /hub and operator POST endpoints. Each POST is broadcast
 * to every client, and caps, stats and templates are also kept in ServerState.
 */
using Microsoft.AspNetCore.SignalR;
using ZalleRo.Shared;

namespace ZalleRo.Server;

/// <summary>
/// Stand-in server: the hub at /hub, and the operator's POSTs, each broadcast to every client.
/// It listens where --urls says.
/// </summary>
public static class StandInServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(new ServerState(GiftItems.Load(Path.Combine(AppContext.BaseDirectory, "gift-items.json"))));

        var app = builder.Build();
        app.MapHub<ZalleRoHub>("/hub");

        app.MapPost("/operator/gift", (GiftTrigger trigger, IHubContext<ZalleRoHub> hub)
            => hub.Clients.All.SendAsync("GiftTrigger", trigger));
        app.MapPost("/operator/stop", (IHubContext<ZalleRoHub> hub)
            => hub.Clients.All.SendAsync("Stop", new Stop()));
        app.MapPost("/operator/caps", (CapsDto caps, ServerState state, IHubContext<ZalleRoHub> hub) =>
        {
            state.Caps = caps;
            return hub.Clients.All.SendAsync("ConfigUpdate", new ConfigUpdate(caps));
        });
        app.MapPost("/operator/stats", (GiftStats stats, ServerState state, IHubContext<ZalleRoHub> hub) =>
        {
            state.Stats = stats;
            return hub.Clients.All.SendAsync("GiftStats", stats);
        });
        app.MapPost("/operator/templates", (LogTemplates templates, ServerState state, IHubContext<ZalleRoHub> hub) =>
        {
            state.Templates = templates;
            return hub.Clients.All.SendAsync("LogTemplates", templates);
        });
        return app;
    }
}

internal static class GiftItems
{
    public static IReadOnlyList<GiftItemInfo> Load(string path)
        => System.Text.Json.JsonSerializer.Deserialize<GiftItemInfo[]>(File.ReadAllText(path),
            System.Text.Json.JsonSerializerOptions.Web) ?? [];
}

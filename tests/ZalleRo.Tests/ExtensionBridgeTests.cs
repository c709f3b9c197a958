/*
 * Runs a real ExtensionBridge on its local WebSocket port and checks that only a handshake from
 * the Throne site's origin is accepted, and that text messages then flow both ways.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using ZalleRo.Client.App.Extension;

namespace ZalleRo.Tests;

public class ExtensionBridgeTests
{
    private static readonly Uri Bridge = new("ws://localhost:18765/");

    [Fact]
    public async Task ThroneOriginConnectsBothWaysAndOtherRequestsAreRefused()
    {
        using var bridge = new ExtensionBridge();
        var received = Channel.CreateUnbounded<string>();
        // The channel turns the event into something the test can await.
        bridge.MessageReceived += m => received.Writer.TryWrite(m);
        await bridge.StartAsync();
        // One 15-second token bounds every network wait, so a hang makes the test fail instead of
        // blocking it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));

        using var other = new ClientWebSocket();
        other.Options.SetRequestHeader("Origin", "https://example.com");
        // This keeps the status code from the handshake so it can be read after the connect fails.
        other.Options.CollectHttpResponseDetails = true;
        await Assert.ThrowsAsync<WebSocketException>(() => other.ConnectAsync(Bridge, timeout.Token));
        // A foreign Origin is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, other.HttpStatusCode);

        using var http = new HttpClient();
        // A plain GET with no WebSocket upgrade gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await http.GetAsync("http://localhost:18765/", timeout.Token)).StatusCode);

        using var extension = new ClientWebSocket();
        extension.Options.SetRequestHeader("Origin", "https://throne.com");
        await extension.ConnectAsync(Bridge, timeout.Token);
        await extension.SendAsync(Encoding.UTF8.GetBytes("""{"action":"connected"}"""), WebSocketMessageType.Text, true, timeout.Token);
        // A text frame from the extension reaches MessageReceived unchanged.
        Assert.Equal("""{"action":"connected"}""", await received.Reader.ReadAsync(timeout.Token));

        await bridge.SendAsync("""{"action":"stop"}""");
        // The short reply fits in 256 bytes and one ReceiveAsync; result.Count bounds the decode.
        var buffer = new byte[256];
        var result = await extension.ReceiveAsync(buffer, timeout.Token);
        Assert.Equal("""{"action":"stop"}""", Encoding.UTF8.GetString(buffer, 0, result.Count));
    }
}

/*
 * Runs a local WebSocket server for the browser extension. StartAsync starts listening, and a
 * background accept loop answers non-WebSocket requests with 400 and requests from any other
 * origin with 403. Each accepted socket replaces and aborts the previous one, and its own receive
 * loop raises MessageReceived once per complete message. SendAsync writes to the current socket,
 * and Stop cancels the loops, closes the socket and stops the listener.
 */
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;

namespace ZalleRo.Client.App.Extension;

/// <summary>
/// Localhost WebSocket server that the ZalleRo browser extension connects to.
/// Only connections from https://throne.com pages are accepted.
/// </summary>
public sealed class ExtensionBridge : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// Current extension connection, replaced on each accept; a receive loop clears it only if it
    /// still refers to that loop's socket.
    /// </summary>
    private WebSocket? _socket;
    private CancellationTokenSource? _cts;

    public event Action<string>? MessageReceived;
    public event Action? ExtensionConnected;
    public event Action? ExtensionDisconnected;

    public bool IsConnected => _socket?.State == WebSocketState.Open;

    public async Task StartAsync()
    {
        _cts = new CancellationTokenSource();
        _listener.Prefixes.Add("http://localhost:18765/");
        _listener.Start();

        // Runs on a thread-pool task so StartAsync returns at once. Disposal or listener
        // exceptions end the loop, and any other exception is swallowed so the loop continues.
        _ = Task.Run(async () =>
        {
            while (!_cts.Token.IsCancellationRequested)
            {
                try
                {
                    var context = await _listener.GetContextAsync();
                    if (!context.Request.IsWebSocketRequest)
                    {
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                        continue;
                    }
                    // Reject connections that don't come from the Throne site.
                    if (context.Request.Headers["Origin"] != "https://throne.com")
                    {
                        context.Response.StatusCode = 403;
                        context.Response.Close();
                        continue;
                    }
                    // Only one extension at a time. The old socket is replaced,
                    // so force-abort it (CloseAsync would block for its close handshake).
                    var stale = _socket;
                    if (stale is not null)
                    {
                        try { stale.Abort(); } catch { }
                    }

                    // Null accepts the connection without a subprotocol.
                    var wsContext = await context.AcceptWebSocketAsync(subProtocol: null);
                    var ws = wsContext.WebSocket;
                    _socket = ws;
                    ExtensionConnected?.Invoke();

                    // Not awaited, so the accept loop can take the next request while this socket
                    // is being read.
                    _ = ReceiveLoop(ws, _cts.Token);
                }
                catch (ObjectDisposedException) { break; }
                catch (HttpListenerException) { break; }
                catch { /* never crash the loop */ }
            }
        }, _cts.Token);
    }

    private async Task ReceiveLoop(WebSocket ws, CancellationToken ct)
    {
        // Messages longer than 4096 bytes arrive in parts; the inner loop appends each part to the
        // stream until EndOfMessage.
        var buffer = new byte[4096];
        try
        {
            while (ws.State == WebSocketState.Open && !ct.IsCancellationRequested)
            {
                using var ms = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    ms.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close) break;

                // GetBuffer avoids a copy but can be longer than the data, so decoding is limited
                // to ms.Length bytes.
                var text = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                MessageReceived?.Invoke(text);
            }
        }
        catch { }
        finally
        {
            // A replaced socket's loop ends after Abort; this check keeps it from clearing the
            // newer socket or raising a false disconnect.
            if (ReferenceEquals(_socket, ws))
            {
                _socket = null;
                ExtensionDisconnected?.Invoke();
            }
        }
    }

    public async Task SendAsync(string json)
    {
        // Does nothing when no socket is open; send errors are also swallowed.
        if (_socket?.State != WebSocketState.Open) return;
        var bytes = Encoding.UTF8.GetBytes(json);
        try
        {
            await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch { }
    }

    public void Stop()
    {
        _cts?.Cancel();
        if (_socket?.State == WebSocketState.Open)
        {
            // Waits at most one second for the close handshake, so Stop does not block
            // indefinitely.
            try { _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000); }
            catch { }
        }
        try { _listener.Stop(); } catch { }
    }

    public void Dispose()
    {
        Stop();
        // Stop runs first, so the loops are cancelled before the token source is disposed.
        _cts?.Dispose();
    }
}

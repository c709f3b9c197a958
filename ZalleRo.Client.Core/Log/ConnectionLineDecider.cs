namespace ZalleRo.Client.Core.Log;

/// <summary>
/// Logs Connected/Disconnected once per transition — not once per ~10s retry.
/// Pure so the dedup rule is unit-testable; WPF-free (string states only).
/// </summary>
public sealed class ConnectionLineDecider
{
    public enum Line { None, Connected, Disconnected }

    private bool _connected;

    /// <summary>
    /// Any status other than exactly "Connected" counts as disconnected. The decider starts
    /// disconnected, so a first non-connected status logs nothing.
    /// </summary>
    public Line Observe(string status)
    {
        if (status == "Connected")
        {
            if (_connected) return Line.None;
            _connected = true;
            return Line.Connected;
        }

        if (!_connected) return Line.None;
        _connected = false;
        return Line.Disconnected;
    }
}

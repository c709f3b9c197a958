namespace ZalleRo.Client.Core.Time;

/// <summary>Monotonic millisecond clock backed by Environment.TickCount64 (never goes backward).</summary>
public sealed class SystemClock : IClock
{
    /// <summary>
    /// Milliseconds since system start; only the difference between two readings means anything.
    /// </summary>
    public long NowMs => Environment.TickCount64;
}

using ZalleRo.Client.Core.Time;

namespace ZalleRo.Client.Core.Engine;

/// <summary>
/// Tracks whether the popup loop is "active" — from manual Start (indefinite) or a
/// gift-trigger burst (bounded). This is a data model only; the UI layer decides
/// what to do when the active state changes.
/// </summary>
public sealed class BurstController
{
    private readonly IClock _clock;
    private long _activeUntil;

    public BurstController(IClock clock)
    {
        _clock = clock;
    }

    public long ActiveUntilMs => _activeUntil;

    public bool IsActive => _clock.NowMs < _activeUntil;

    public void Trigger(int burstLengthMs)
    {
        var until = _clock.NowMs + burstLengthMs;
        // Trigger only ever extends the window, so it never shortens an indefinite run or a longer
        // pending burst.
        if (until > _activeUntil)
        {
            _activeUntil = until;
        }
    }

    public void StartIndefinite()
    {
        _activeUntil = long.MaxValue;
    }

    public void Stop()
    {
        // Setting the end to now makes IsActive false at once, because the check is strict
        // less-than.
        _activeUntil = _clock.NowMs;
    }
}

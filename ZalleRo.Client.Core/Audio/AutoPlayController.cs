namespace ZalleRo.Client.Core.Audio;

/// <summary>
/// Decides when the audio bed follows the popups: it starts when popups appear, lingers for
/// lingerMs after they are gone, then fades for fadeMs and stops. Popups coming back during the
/// linger keep it playing; during the fade they start it again.
/// </summary>
public sealed class AutoPlayController(int lingerMs, int fadeMs)
{
    private enum Phase { Idle, Playing, Fading }

    private Phase _phase;
    // When the popups were last seen gone (Playing), or when the fade began (Fading).
    private long? _since;

    public AutoPlayAction Update(bool present, long nowMs)
    {
        if (present)
        {
            _since = null;
            if (_phase == Phase.Playing) return AutoPlayAction.None;
            _phase = Phase.Playing;
            return AutoPlayAction.Start;
        }

        if (_phase == Phase.Idle) return AutoPlayAction.None;
        _since ??= nowMs;
        if (_phase == Phase.Playing && nowMs - _since >= lingerMs)
        {
            _phase = Phase.Fading;
            _since = nowMs;
            return AutoPlayAction.BeginFade;
        }

        if (_phase == Phase.Fading && nowMs - _since >= fadeMs)
        {
            _phase = Phase.Idle;
            _since = null;
            return AutoPlayAction.Stop;
        }

        return AutoPlayAction.None;
    }

    public void Reset()
    {
        _phase = Phase.Idle;
        _since = null;
    }
}

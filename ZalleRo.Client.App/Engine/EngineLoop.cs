/*
 * Runs the core engine's Tick on the UI thread from a DispatcherTimer, then calls the optional
 * OnTick callback. Start attaches the handler once and syncs the interval. Call RefreshInterval
 * again whenever the engine's effective interval changes while the loop runs.
 */
using System.Windows.Threading;
using ZalleRo.Client.Core.Engine;

namespace ZalleRo.Client.App.Engine;

/// <summary>
/// Drives the core <see cref="PopupEngine"/> tick on a DispatcherTimer whose
/// interval follows the engine's effective interval.
/// </summary>
public sealed class EngineLoop
{
    private readonly PopupEngine _engine;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// Keeps a later Start, for example after StopLoop, from attaching a second Tick handler.
    /// </summary>
    private bool _wired;

    /// <summary>Optional diagnostics sink (timer start).</summary>
    public Action<string>? Diag { get; set; }

    public EngineLoop(PopupEngine engine)
    {
        _engine = engine;
        _timer = new DispatcherTimer();
    }

    public Action? OnTick { get; set; }

    public void Start()
    {
        if (!_wired)
        {
            _timer.Tick += (_, _) =>
            {
                _engine.Tick();
                OnTick?.Invoke();
            };
            _wired = true;
        }
        RefreshInterval();
        _timer.Start();
        Diag?.Invoke($"LOOP-TIMER: tick timer started ({_timer.Interval.TotalMilliseconds:0} ms interval).");
    }

    public void StopLoop() => _timer.Stop();

    public void RefreshInterval()
    {
        // Clamps to at least 1 ms, so a zero or negative effective interval still gives the timer
        // a usable interval.
        var ms = Math.Max(1, _engine.EffectiveIntervalMs);
        _timer.Interval = TimeSpan.FromMilliseconds(ms);
    }
}

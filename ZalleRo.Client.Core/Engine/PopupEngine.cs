/*
 * Computes the popup loop with no UI dependency: StartCycle and TriggerBurst arm the shared
 * BurstController, and the UI timer then calls Tick, which checks the active state and the
 * on-screen cap, takes the next image from the ShuffleBag, picks a monitor, places a square popup
 * and hands it to the IPopupSurface. Stop ends the loop and closes every popup. Diagnostics go to
 * LoopDiag, and repeated messages of one category are suppressed until the category changes.
 */
using ZalleRo.Client.Core.Cache;
using ZalleRo.Client.Core.Config;
using ZalleRo.Client.Core.Layout;

namespace ZalleRo.Client.Core.Engine;

/// <summary>
/// Pure popup-loop logic with no UI-framework dependency. The UI layer owns the timer
/// and the actual window management; this class computes what to show and where.
/// </summary>
public sealed class PopupEngine
{
    private readonly BurstController _burst;
    private readonly IImageCache _cache;
    private readonly PlacementCalculator _placement;
    private readonly IMonitorProvider _monitors;
    private readonly IPopupSurface _surface;
    private readonly ShuffleBag _sequencer;

    public const double BasePopupPx = 300;

    /// <summary>
    /// Holds the settings after clamping against the global caps, so Tick reads only in-range
    /// values.
    /// </summary>
    private PopupSettings _effective;
    private int _maxConcurrent;
    /// <summary>
    /// Category of the last tick message; it is cleared on start and stop so the first tick
    /// afterwards always logs.
    /// </summary>
    private string? _lastTickCat;

    public Action<string>? LoopDiag { get; set; }

    /// <summary>True when the cache has at least one image to show.</summary>
    public bool HasImages => _cache.Count > 0;
    public bool IsActive => _burst.IsActive;
    public int EffectiveIntervalMs => _effective.IntervalMs;

    public PopupEngine(
        BurstController burst,
        IImageCache cache,
        PlacementCalculator placement,
        IMonitorProvider monitors,
        IPopupSurface surface,
        ShuffleBag sequencer)
    {
        _burst = burst;
        _cache = cache;
        _placement = placement;
        _monitors = monitors;
        _surface = surface;
        _sequencer = sequencer;
        _effective = PopupSettings.Default;
        _maxConcurrent = PopupSettings.Default.MaxConcurrentPopups;
    }

    public void UpdateSettings(PopupSettings settings, GlobalCaps caps)
    {
        _effective = SettingsClamp.Apply(settings, caps);
        _maxConcurrent = _effective.MaxConcurrentPopups;
    }

    public void StartCycle()
    {
        var imgs = _cache.List();
        // The sequence is reset only when the loop is idle, so a burst that arrives while popups
        // are running keeps the current shuffle order.
        if (!_burst.IsActive)
        {
            _sequencer.Reset(imgs);
        }

        // This sets the end time to long.MaxValue, and Trigger only ever extends the end time, so
        // a later gift burst cannot shorten a manual run.
        _burst.StartIndefinite();
        LogBegin("Start (manual)", imgs.Count);
    }

    public void TriggerBurst(int durationMs)
    {
        var imgs = _cache.List();
        if (!_burst.IsActive)
        {
            _sequencer.Reset(imgs);
        }

        _burst.Trigger(durationMs);
        LogBegin($"Gift burst ({durationMs} ms)", imgs.Count);
    }

    public void Stop()
    {
        _burst.Stop();
        _surface.CloseAll();
        _lastTickCat = null;
        LoopDiag?.Invoke("LOOP-STOP: loop stopped; all popups closed.");
    }

    /// <summary>Called on each timer tick by the UI layer.</summary>
    public void Tick()
    {
        if (!_burst.IsActive)
        {
            TickLog("LOOP-IDLE", "tick skipped - loop not active (press Start, or wait for a gift burst).");
            return;
        }

        // The cap is checked before Next so that no image is consumed from the sequence while the
        // screen is full.
        if (_surface.VisibleCount >= _maxConcurrent)
        {
            TickLog("LOOP-FULL", $"holding - already at the max of {_maxConcurrent} popup(s) on screen.");
            return;
        }

        var img = _sequencer.Next();
        if (img is null)
        {
            TickLog("LOOP-NOIMG", "no image to show - the image list is empty (cache has 0 usable images).");
            return;
        }

        // Popups are square; for example, a SizeScale of 1.5 gives 300 × 1.5 = 450 px per side.
        var sizePx = BasePopupPx * _effective.SizeScale;
        // Failures from monitor lookup, placement or display are logged rather than rethrown, so
        // one bad tick does not stop the timer.
        try
        {
            var all = _monitors.GetMonitors();
            if (all.Count == 0)
            {
                TickLog("LOOP-NOMON", "no monitors detected - cannot place a popup.");
                return;
            }

            var monitor = MonitorSelection.Resolve(all, _effective.PopupMonitor);
            var rect = _placement.Place(monitor, sizePx, sizePx);
            _surface.ShowPopup(img, rect, _effective.OnScreenMs);
            TickLog("LOOP-OK", "loop running - showing popups.");
        }
        catch (Exception ex)
        {
            TickLog("LOOP-ERR", "error placing/showing a popup - " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    private void LogBegin(string what, int imageCount)
    {
        _lastTickCat = null;
        if (imageCount == 0)
        {
            LoopDiag?.Invoke(
                "LOOP-EMPTY: " + what + " - 0 images in cache; nothing to show. Add images via Popups -> Open folder (first-launch seeding may have failed).");
        }
        else
        {
            LoopDiag?.Invoke($"LOOP-START: {what} - looping over {imageCount} image(s).");
        }
    }

    private void TickLog(string code, string msg)
    {
        // OK and FULL share one category, so a running loop that alternates OK, FULL, OK logs only
        // the first message.
        var cat = code is "LOOP-OK" or "LOOP-FULL" ? "LOOP-RUN" : code;
        if (cat == _lastTickCat)
        {
            return;
        }

        _lastTickCat = cat;
        LoopDiag?.Invoke(code + ": " + msg);
    }
}

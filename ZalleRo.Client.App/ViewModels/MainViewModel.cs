/*
 * Backs the tray menu and its pages. Popup sliders are clamped against the server caps, written
 * back, saved and pushed into the popup engine and loop on every change. A separate audio section
 * mirrors its own settings into an audio controller and store. Server callbacks for gift, stop,
 * caps, stats and connection status drive the engine, the goal display and a capped activity log.
 * Two flags, _applying for popup settings and _applyingAudio for audio, stop programmatic
 * rebinding from saving again. AttachAudio, AttachHotkeys and SetHub run after construction; until
 * then, audio and hub actions skip their work and hotkeys are applied but not saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZalleRo.Client.App.Audio;
using ZalleRo.Client.App.Engine;
using ZalleRo.Client.App.Platform;
using ZalleRo.Client.Core.Audio;
using ZalleRo.Client.Core.Cache;
using ZalleRo.Client.Core.Config;
using ZalleRo.Client.Core.Engine;
using ZalleRo.Client.Core.Goal;
using ZalleRo.Client.Core.Layout;
using ZalleRo.Shared;
using ZalleRo.Client.Core.Input;
using ZalleRo.Client.Core.Log;
using Microsoft.AspNetCore.SignalR.Client;

namespace ZalleRo.Client.App.ViewModels;

/// <summary>
/// The tray-menu content: live sliders (engine flips instantly), stats, cache, Start/Stop.
/// Settings persist after every change.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    private readonly PopupEngine _engine;
    private readonly EngineLoop _loop;
    private readonly ISettingsStore _store;
    private readonly IImageCache _cache;
    private readonly string _cacheFolder;
    private readonly IMonitorProvider _monitors;
    /// <summary>
    /// Set while PushSettings or RefreshMonitors writes properties back. The generated change hooks
    /// call PushSettings, which returns at once while this is true, so write-backs don't recurse.
    /// </summary>
    private bool _applying; // reentrancy guard while rebinding values

    // The self-hosted audio bed — wired after construction via AttachAudio.
    private IAudioController? _audio;
    /// <summary>
    /// Store, folder and device provider stay null or empty until AttachAudio runs; every use below
    /// is null-conditional.
    /// </summary>
    private IAudioSettingsStore? _audioStore;
    private string _audioFolder = "";
    private IAudioDeviceProvider? _audioDevices;
    /// <summary>The user has manually Played/Paused; auto-play backs off until the next gift.</summary>
    public bool AudioManualOverride { get; set; }
    private IHotkeySettingsStore? _hotkeyStore;
    /// <summary>
    /// Audio counterpart of _applying: while true, every audio change hook and OnBarChanged return
    /// without pushing to the controller or saving.
    /// </summary>
    private bool _applyingAudio;
    private HubConnection? _hub;

    /// <summary>The operator's confirmed caps (GlobalCaps.None until the server sends values).</summary>
    private GlobalCaps _serverCaps = GlobalCaps.None;
    private readonly GoalTracker _goal = new();
    /// <summary>
    /// Starts with the default templates; OnLogTemplates swaps them later without rebuilding the
    /// log.
    /// </summary>
    private readonly ActivityLog _log = new(ToSet(LogTemplates.Default));
    /// <summary>
    /// Sees every status string; its answer decides whether a connect or disconnect line is logged.
    /// </summary>
    private readonly ConnectionLineDecider _connLines = new();
    /// <summary>Activity log lines for the Updates page (newest last — top-sorted by the view).</summary>
    public ObservableCollection<string> LogLines { get; } = new();
    /// <summary>
    /// Append trims from index 0, so the oldest lines go first once the count passes 100.
    /// </summary>
    private const int LogCap = 100; // older lines beyond this are dropped
    public event Action<string>? GoalFloat; // "+$X.XX" for the overlay
    public event Action? LogAppended; // a line was added — tick the Updates toggle if the sorter's off

    /// <summary>
    /// The constructor seeds these six through their backing fields, so their change hooks don't
    /// fire before the monitor list exists.
    /// </summary>
    [ObservableProperty] private double _sizeScale;
    [ObservableProperty] private int _onScreenMs;
    [ObservableProperty] private int _intervalMs;
    [ObservableProperty] private int _maxConcurrentPopups;
    [ObservableProperty] private double _giftSoundVolume;
    /// <summary>
    /// Dropdown index: 0 is "All monitors" and n is monitor n−1. The saved PopupMonitor is this
    /// index minus one, so −1 means all monitors.
    /// </summary>
    [ObservableProperty] private int _selectedMonitorOption;
    [ObservableProperty] private bool _acceptActionsFromOthers;
    [ObservableProperty] private bool _suppressWarnings;

    [ObservableProperty] private string _connectionStatus = "Offline (local mode)";
    [ObservableProperty] private string _imageCountText = "";
    [ObservableProperty] private string _sizePixelsText = "";
    [ObservableProperty] private string _goalTotalText = "$0.00";
    [ObservableProperty] private string _goalTargetText = "$100.00";
    [ObservableProperty] private string _lastGifterText = "No gifts yet";

    [ObservableProperty] private bool _isPopupsWindowOpen;
    [ObservableProperty] private bool _isThroneWindowOpen;
    [ObservableProperty] private bool _isSettingsWindowOpen;
    [ObservableProperty] private bool _isAudioWindowOpen;

    /// <summary>
    /// Defaults only; AttachAudio overwrites them from the audio store.
    /// </summary>
    [ObservableProperty] private double _audioMasterVolume = 0.7;
    [ObservableProperty] private bool _binauralEnabled = true;
    [ObservableProperty] private double _binauralVolume = 0.6;
    [ObservableProperty] private bool _customAudioEnabled;
    [ObservableProperty] private double _customVolume = 0.5;
    [ObservableProperty] private double _audioBaseHz = 200d;
    [ObservableProperty] private string? _selectedAudioFile;
    [ObservableProperty] private bool _autoPlayWithPopups = true;
    [ObservableProperty] private double _rotationRateHz;
    [ObservableProperty] private bool _isAudioPlaying;
    [ObservableProperty] private int _selectedAudioDeviceOption;

    [ObservableProperty] private string _startHotkeyText = HotkeySettings.Default.StartHotkey;
    [ObservableProperty] private string _stopHotkeyText = HotkeySettings.Default.StopHotkey;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanLaunchExtension))]
    private bool _throneConnected;
    [ObservableProperty] private string _throneUsername = "";
    [ObservableProperty] private string _throneTotalText = "$0.00";
    [ObservableProperty] private string _spendingLimitText = "No limit set";
    [ObservableProperty] private string _remainingBalanceText = "";
    [ObservableProperty] private string _claimStatusText = "";
    [ObservableProperty] private bool _isClaimPopupOpen;
    [ObservableProperty] private string _claimInput = "";
    /// <summary>
    /// Entered in dollars; SaveSpendingLimit converts it to cents before sending it.
    /// </summary>
    [ObservableProperty] private double _spendingLimitDollars;
    [ObservableProperty] private string _limitExplanation = "";
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanLaunchExtension))]
    private bool _extensionRunning;

    public ObservableCollection<AudioBarViewModel> Bars { get; } = new();
    public ObservableCollection<string> AudioFiles { get; } = new();
    public ObservableCollection<string> AudioDeviceOptions { get; } = new();
    public ObservableCollection<string> MonitorOptions { get; } = new();
    /// <summary>
    /// These names are the parameter ApplyPreset matches against.
    /// </summary>
    public IReadOnlyList<string> AudioPresetNames { get; } = AudioPresets.All.Select(p => p.Name).ToArray();
    public ObservableCollection<GiftItemInfo> GiftItems { get; } = new();

    /// <summary>Wired by the host: registers the hotkeys after they change.</summary>
    public Action<HotkeySettings> ApplyHotkeys { get; set; } = _ => { };
    /// <summary>
    /// The confirm delegates default to true, so without host wiring the cache wipe and high-load
    /// start go ahead without asking.
    /// </summary>
    public Func<string, bool> ConfirmClearCache { get; set; } = _ => true;
    public Func<string, bool> ConfirmHighLoad { get; set; } = _ => true;
    public Action OpenPopupsWindow { get; set; } = () => { };
    public Action OpenThroneWindow { get; set; } = () => { };
    public Action OpenSettingsWindow { get; set; } = () => { };
    public Action OpenAudioWindow { get; set; } = () => { };

    /// <summary>
    /// Until a hub is set, the claim, unclaim, limit and refresh calls return early.
    /// </summary>
    public void SetHub(HubConnection hub) => _hub = hub;

    /// <summary>Shows the current version on the tray caption</summary>
    public string VersionText => "v" + (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "?");

    /// <summary>Range hints shown beside each setting.</summary>
    public string OnScreenHint => $"(min {SafetyLimits.MinOnScreenMs} ms, no maximum)";
    public string IntervalHint => $"(min {SafetyLimits.MinIntervalMs} ms, no maximum)";
    public string MaxConcurrentHint => $"(min {SafetyLimits.MinConcurrentPopups}, no maximum; warns above {SafetyLimits.WarnConcurrentThreshold})";

    public double SizeMinimum => SafetyLimits.MinSizeScale;
    public double SizeMaximum => SafetyLimits.MaxSizeScale;

    /// <summary>Set by the tray host (it knows how the consent window is created).</summary>
    public Func<Window>? CreateConsentWindow { get; set; }

    /// <summary>
    /// RefreshMonitors runs before PushSettings so the saved monitor index is checked against the
    /// current option list before the first clamp and save.
    /// </summary>
    public MainViewModel(PopupEngine engine, EngineLoop loop, ISettingsStore store, IImageCache cache,
        string cacheFolder, IMonitorProvider monitors)
    {
        _engine = engine;
        _loop = loop;
        _store = store;
        _cache = cache;
        _cacheFolder = cacheFolder;
        _monitors = monitors;

        var s = store.Load();
        _sizeScale = s.SizeScale;
        _onScreenMs = s.OnScreenMs;
        _intervalMs = s.IntervalMs;
        _maxConcurrentPopups = s.MaxConcurrentPopups;
        _giftSoundVolume = s.GiftSoundVolume;
        // Example: a saved PopupMonitor of 1 becomes option 2 ("Monitor 2"); −1 becomes option 0
        // ("All monitors").
        _selectedMonitorOption = s.PopupMonitor + 1;
        RefreshMonitors();
        PushSettings();
        RefreshImageCount();
    }

    /// <summary>
    /// Each hook runs a full push, so every slider step clamps, saves and updates the engine.
    /// </summary>
    partial void OnSizeScaleChanged(double value) => PushSettings();
    partial void OnOnScreenMsChanged(int value) => PushSettings();
    partial void OnIntervalMsChanged(int value) => PushSettings();
    partial void OnMaxConcurrentPopupsChanged(int value) => PushSettings();
    partial void OnGiftSoundVolumeChanged(double value) => PushSettings();
    partial void OnSelectedMonitorOptionChanged(int value) => PushSettings();

    /// <summary>
    /// Reverses the +1 from the constructor: option 0 becomes PopupMonitor −1.
    /// </summary>
    private PopupSettings Current() => new()
    {
        SizeScale = SizeScale,
        OnScreenMs = OnScreenMs,
        IntervalMs = IntervalMs,
        MaxConcurrentPopups = MaxConcurrentPopups,
        GiftSoundVolume = GiftSoundVolume,
        PopupMonitor = SelectedMonitorOption - 1,
    };

    /// <summary>
    /// Clamps the current values, writes the clamped values back to the UI, then saves them and
    /// hands them to the engine and loop. The write-backs fire the change hooks, but those return
    /// early because _applying is set.
    /// </summary>
    private void PushSettings()
    {
        if (_applying) return;
        _applying = true;
        try
        {
            // Whatever SettingsClamp.Apply returns for these values and the server caps replaces
            // what the user entered.
            var clamped = SettingsClamp.Apply(Current(), _serverCaps);
            SizeScale = clamped.SizeScale;
            OnScreenMs = clamped.OnScreenMs;
            IntervalMs = clamped.IntervalMs;
            MaxConcurrentPopups = clamped.MaxConcurrentPopups;
            // SelectedMonitorOption is not written back; only the five numeric values are.
            GiftSoundVolume = clamped.GiftSoundVolume;

            _store.Save(clamped); // persisted immediately
            _engine.UpdateSettings(clamped, _serverCaps);
            // Runs after the engine has the new settings.
            _loop.RefreshInterval();
            UpdateSizePixels();
        }
        finally { _applying = false; }
    }

    [RelayCommand]
    public void RefreshMonitors()
    {
        var wasApplying = _applying;
        _applying = true;
        try
        {
            var choice = SelectedMonitorOption;
            // With no provider, the list holds only "All monitors".
            var monitors = _monitors?.GetMonitors() ?? Array.Empty<MonitorInfo>();
            MonitorOptions.Clear();
            MonitorOptions.Add("All monitors");
            // Sizes are shown without decimals, e.g. "Monitor 1  (1920×1080)". A saved index past
            // the new list's end falls back to option 0.
            for (var i = 0; i < monitors.Count; i++)
                MonitorOptions.Add($"Monitor {i + 1}  ({monitors[i].Width:0}×{monitors[i].Height:0})");
            // The index we had; a monitor that's gone resolves to all monitors downstream.
            SelectedMonitorOption = choice < MonitorOptions.Count && choice >= 0 ? choice : 0;
        }
        finally { _applying = wasApplying; }
    }

    /// <summary>
    /// BasePopupPx times the scale, rounded to whole pixels.
    /// </summary>
    private void UpdateSizePixels() => SizePixelsText = $"≈ {PopupEngine.BasePopupPx * SizeScale:0} px";

    private void RefreshImageCount()
        => ImageCountText = _cache.Count == 0 ? "No images in cache!" : $"{_cache.Count} images in cache";

    /// <summary>
    /// Arguments are passed by position, so their order must match the LogTemplateSet constructor.
    /// </summary>
    private static LogTemplateSet ToSet(LogTemplates t)
        => new(t.Gift, t.DashboardStart, t.LocalStart, t.LocalStop, t.OperatorStop, t.GoalReset, t.Connected, t.Disconnected, t.MonthlyReset);

    private void Append(string? line)
    {
        // Log helpers can return null; such lines are dropped and LogAppended is not raised.
        if (line is null) return;
        LogLines.Add(line);
        while (LogLines.Count > LogCap) LogLines.RemoveAt(0);
        LogAppended?.Invoke();
    }

    public void OnLogTemplates(LogTemplates t) => _log.UpdateTemplates(ToSet(t));

    public void LogDiagnostic(string line) => Append(line);

    /// <summary>
    /// Starts the loop before triggering the burst. A gift without details logs the dashboard-start
    /// line instead of a gift line. The sound plays at the current GiftSoundVolume.
    /// </summary>
    public void OnServerGift(int burstMs, GiftInfo? gift)
    {
        RefreshImageCount();
        _loop.Start();
        _engine.TriggerBurst(burstMs);
        PlayGiftSound?.Invoke(GiftSoundVolume);
        Append(gift is null ? _log.DashboardStart() : _log.Gift(gift.Gifter, gift.Item, gift.AmountCents, burstMs));
    }

    public void OnServerStop()
    {
        // StopAudioBed also sets AudioManualOverride, so an operator stop holds off auto-play too.
        _engine.Stop();
        StopAudioBed();
        Append(_log.OperatorStop());
    }

    public void OnServerCaps(CapsDto caps)
    {
        // Only the interval, size and concurrency caps are taken from the server.
        _serverCaps = new GlobalCaps
        {
            MinIntervalMs = caps.MinIntervalMs,
            MaxSizeScale = caps.MaxSizeScale,
            MaxConcurrentPopups = caps.MaxConcurrentPopups,
        };
        PushSettings(); // values above a new cap get pulled to it (and saved)
    }

    public void OnServerStats(GiftStats s)
    {
        // Every display value comes from GoalTracker.Apply, which also reports whether the goal
        // reset and whether an amount should float on the overlay.
        var display = _goal.Apply(s.TotalCents, s.LastGifter, s.LastGiftCents);
        GoalTotalText = display.TotalText;
        GoalTargetText = display.GoalText;
        GoalProgress = display.Progress;
        LastGifterText = display.LastGifterText;
        if (display.FloatCents is { } add)
            GoalFloat?.Invoke("+" + GoalTracker.Money(add));
        if (display.GoalWasReset)
            Append(_log.GoalReset());
    }

    [ObservableProperty] private double _goalProgress; // 0..1 for the donation-wars bar
    [ObservableProperty] private bool _updateReady; // shown in the tray menu; set by the update check

    public void SetUpdateReady() => UpdateReady = true;

    /// <summary>Called by the host's SignalR plumbing; maps phases to friendly text.</summary>
    public void SetConnectionStatus(string status)
    {
        // The raw status is shown as is; only a Connected or Disconnected answer from the decider
        // adds a log line.
        ConnectionStatus = status;
        switch (_connLines.Observe(status))
        {
            case ConnectionLineDecider.Line.Connected: Append(_log.Connected()); break;
            case ConnectionLineDecider.Line.Disconnected: Append(_log.Disconnected()); break;
        }
    }

    /// <summary>Wired to the client's local sound file (separate from the popup bundle).</summary>
    public Action<double>? PlayGiftSound { get; set; }

    [RelayCommand]
    private void Start()
    {
        // Pushing first means the warning check and the engine both see clamped values.
        PushSettings();
        RefreshImageCount();
        // The limit matches MaxConcurrentHint. Declining starts nothing, but the settings are
        // already saved.
        if (!SuppressWarnings && MaxConcurrentPopups > SafetyLimits.WarnConcurrentThreshold)
        {
            var warning = $"You've set the maximum popups to {MaxConcurrentPopups}, above the recommended {SafetyLimits.WarnConcurrentThreshold}.\n\n"
                + "High popup counts and frequencies can cause performance issues (lag or an unresponsive desktop).\n\nStart the popup cycle anyway?";
            if (!ConfirmHighLoad(warning)) return;
        }
        // The loop starts before the cycle, the same order OnServerGift uses.
        _loop.Start();
        _engine.StartCycle();
        Append(_log.LocalStart());
    }

    [RelayCommand]
    private void Stop()
    {
        // Stopping also pushes, so the current slider values are saved before the engine stops.
        PushSettings();
        _engine.Stop();
        StopAudioBed();
        Append(_log.LocalStop());
    }

    private void StopAudioBed()
    {
        AudioManualOverride = true; // hold off auto-play until the next gift
        // 600 ms fade. IsAudioPlaying drops to false at once, even while the fade is still
        // running.
        _audio?.FadeOutAndStop(600); // fade the bed out rather than cut it

        IsAudioPlaying = false;
    }

    [RelayCommand]
    private void OpenCacheFolder() => OpenFolder(_cacheFolder);

    /// <summary>
    /// Ignores an empty path. Otherwise it creates the folder first so Explorer has something to
    /// open, and quotes the path so spaces survive. Every exception is swallowed.
    /// </summary>
    private static void OpenFolder(string path)
    {
        try
        {
            if (string.IsNullOrEmpty(path)) return;
            Directory.CreateDirectory(path);
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{path}\"") { UseShellExecute = false });
        }
        catch { /* shell errors are not worth surfacing */ }
    }

    [RelayCommand]
    private void ClearCache()
    {
        // Deletes only the files directly inside the cache folder, not subfolders.
        if (!ConfirmClearCache($"Delete all files in:\n{_cacheFolder}?")) return;

        try
        {
            foreach (var file in Directory.EnumerateFiles(_cacheFolder))
            {
                // Only an IOException on a single file is skipped; the loop then moves on to the
                // next file.
                try { File.Delete(file); } catch (IOException) { /* in use right now — skip */ }
            }
        }
        catch (DirectoryNotFoundException) { /* already empty/gone */ }
        // Runs after deletion so previews don't outlive their files; the count then shows what was
        // left.
        ClearDecodedImages?.Invoke();
        RefreshImageCount();
    }

    /// <summary>Wired by the host: drop decoded preview bitmaps after a cache wipe.</summary>
    public Action ClearDecodedImages { get; set; } = () => { };

    [RelayCommand]
    private void AddShortcuts()
    {
        // Success and failure both appear only as the logged message.
        var result = ShortcutService.CreateShortcuts();
        Append(result.Message);
        // Failures surface via the log line above (no blocking dialog — this runs on the click thread).
    }

    [RelayCommand]
    private void RestoreDefaultMedia()
    {
        // The returned count goes straight into the log line.
        var restored = CachePaths.RestoreDefaults();
        ClearDecodedImages?.Invoke();
        RefreshImageCount();
        Append($"Restored {restored} default media file(s).");
    }

    public void AttachAudio(IAudioSettingsStore store, IAudioController audio, string folder, IAudioDeviceProvider devices)
    {
        // The whole body runs under the guard, so the property assignments below neither save nor
        // push. The controller is then set explicitly, mostly from the loaded values.
        _applyingAudio = true; // reentrancy guard: the load-time push must not echo back as a write
        try
        {
        _audioStore = store;
        _audio = audio;
        _audioFolder = folder;
        _audioDevices = devices;
        // A failure to create the folder is ignored; the file scan then runs on whatever is there.
        try { if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder); } catch { }

        var s = store.Load();
        AudioMasterVolume = s.MasterVolume;
        BinauralEnabled = s.BinauralEnabled;
        BinauralVolume = s.BinauralVolume;
        CustomAudioEnabled = s.CustomEnabled;
        CustomVolume = s.CustomVolume;
        AudioBaseHz = s.BaseHz;
        AutoPlayWithPopups = s.AutoPlayWithPopups;
        RotationRateHz = s.RotationRateHz;
        SelectedAudioDeviceOption = s.OutputDevice + 1; // refreshed live before we push it (below)

        // Devices are listed before ResolveAudioDevice runs below. Its nested guard restores true,
        // so the guard holds.
        RefreshAudioDevices(); // fills the dropdown (System default + devices)

        Bars.Clear();
        var offsets = BrainwaveBands.Offsets;
        // One bar per BrainwaveBands offset. Missing saved levels become 0 and extra ones are
        // ignored: 5 offsets with 3 saved levels gives two bars at 0.
        for (var i = 0; i < offsets.Count; i++)
        {
            var level = i < s.BarLevels.Length ? s.BarLevels[i] : 0.0;
            var bar = new AudioBarViewModel(offsets[i], level);
            // Each bar's changes reach OnBarChanged, which pushes and saves unless guarded.
            bar.PropertyChanged += OnBarChanged;
            Bars.Add(bar);
        }

        RefreshAudioFiles();
        // The saved file is selected only if it is still in the folder; otherwise the selection is
        // left as it was.
        if (s.SelectedFileName is not null && AudioFiles.Contains(s.SelectedFileName))
            SelectedAudioFile = s.SelectedFileName;

        // Push the loaded settings into the engine.
        audio.MasterVolume = s.MasterVolume;
        // These come from the loaded settings, not from the properties set above.
        audio.BinauralEnabled = s.BinauralEnabled;
        audio.BinauralVolume = s.BinauralVolume;
        audio.CustomEnabled = s.CustomEnabled;
        audio.CustomVolume = s.CustomVolume;
        audio.RotationRateHz = s.RotationRateHz;
        audio.OutputDevice = ResolveAudioDevice(); // the saved index resolved against the fresh live list
        // Base frequency and all bar levels go to the controller together in one call.
        audio.SetBars(s.BaseHz, Bars.Select(b => b.Level).ToArray());
        audio.SelectFile(ResolveAudioPath());
        }
        finally { _applyingAudio = false; }
    }

    /// <summary>
    /// Each audio hook follows the same order: return if guarded, push to the controller if one is
    /// attached, then save.
    /// </summary>
    partial void OnAudioMasterVolumeChanged(double value)
    {
        if (_applyingAudio) return;
        if (_audio is not null) _audio.MasterVolume = value;
        SaveAudio();
    }

    partial void OnBinauralEnabledChanged(bool value)
    {
        if (_applyingAudio) return;
        if (_audio is not null) _audio.BinauralEnabled = value;
        SaveAudio();
    }

    partial void OnBinauralVolumeChanged(double value)
    {
        if (_applyingAudio) return;
        if (_audio is not null) _audio.BinauralVolume = value;
        SaveAudio();
    }

    partial void OnCustomAudioEnabledChanged(bool value)
    {
        if (_applyingAudio) return;
        if (_audio is not null) _audio.CustomEnabled = value;
        SaveAudio();
    }

    partial void OnCustomVolumeChanged(double value)
    {
        if (_applyingAudio) return;
        if (_audio is not null) _audio.CustomVolume = value;
        SaveAudio();
    }

    /// <summary>
    /// Base frequency has no controller property of its own; it reaches the controller through
    /// SetBars together with the levels.
    /// </summary>
    partial void OnAudioBaseHzChanged(double value)
    {
        if (_applyingAudio) return;
        PushBars();
        SaveAudio();
    }

    partial void OnSelectedAudioFileChanged(string? value)
    {
        if (_applyingAudio) return;
        _audio?.SelectFile(ResolveAudioPath());
        SaveAudio();
    }

    /// <summary>
    /// Only saved; nothing in this class pushes it to the controller.
    /// </summary>
    partial void OnAutoPlayWithPopupsChanged(bool value)
    {
        if (_applyingAudio) return;
        SaveAudio();
    }

    partial void OnRotationRateHzChanged(double value)
    {
        if (_applyingAudio) return;
        if (_audio is not null) _audio.RotationRateHz = value;
        SaveAudio();
    }

    partial void OnSelectedAudioDeviceOptionChanged(int value)
    {
        if (_applyingAudio) return;
        if (_audio is not null) _audio.OutputDevice = ResolveAudioDevice();
        SaveAudio();
    }

    /// <summary>
    /// Null when no file is selected, otherwise the file name joined onto the audio folder.
    /// </summary>
    private string? ResolveAudioPath()
        => !string.IsNullOrEmpty(SelectedAudioFile) ? Path.Combine(_audioFolder, SelectedAudioFile) : null;

    /// <summary>
    /// OutputDevice reverses the dropdown offset: option 0 ("System default") is saved as −1.
    /// </summary>
    private AudioSettings BuildAudioSettings() => new()
    {
        MasterVolume = AudioMasterVolume,
        BinauralEnabled = BinauralEnabled,
        BinauralVolume = BinauralVolume,
        CustomEnabled = CustomAudioEnabled,
        CustomVolume = CustomVolume,
        BaseHz = AudioBaseHz,
        BarLevels = Bars.Select(b => b.Level).ToArray(),
        SelectedFileName = SelectedAudioFile,
        AutoPlayWithPopups = AutoPlayWithPopups,
        RotationRateHz = RotationRateHz,
        OutputDevice = SelectedAudioDeviceOption - 1,
    };

    /// <summary>Index 0 is "System default" (-1); the other rows map to device indices.</summary>
    private int ResolveAudioDevice()
        => AudioDeviceSelection.Resolve(Math.Max(0, AudioDeviceOptions.Count - 1), SelectedAudioDeviceOption - 1);

    [RelayCommand]
    public void RefreshAudioDevices()
    {
        // Same pattern as RefreshMonitors. An out-of-range choice falls back to 0 ("System
        // default"), and the controller's device is not changed here.
        var wasApplying = _applyingAudio;
        _applyingAudio = true; // repopulating must not echo a write or push a surprise device change
        try
        {
            var choice = SelectedAudioDeviceOption;
            var devices = _audioDevices?.GetOutputDevices() ?? Array.Empty<string>();
            AudioDeviceOptions.Clear();
            AudioDeviceOptions.Add("System default");
            foreach (var name in devices) AudioDeviceOptions.Add(name);
            SelectedAudioDeviceOption = choice >= 0 && choice < AudioDeviceOptions.Count ? choice : 0;
        }
        finally { _applyingAudio = wasApplying; }
    }

    /// <summary>
    /// The clamped copy is what gets saved; the bound properties keep their unclamped values.
    /// </summary>
    private void SaveAudio() => _audioStore?.Save(AudioSettingsClamp.Apply(BuildAudioSettings()));

    private void PushBars() => _audio?.SetBars(AudioBaseHz, Bars.Select(b => b.Level).ToArray());

    /// <summary>
    /// Any property change on a bar pushes all bar levels and saves.
    /// </summary>
    private void OnBarChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_applyingAudio) return;
        PushBars();
        SaveAudio();
    }

    /// <summary>
    /// Loads the hotkeys and shows them, then returns them to the caller; ApplyHotkeys is not
    /// called here.
    /// </summary>
    public HotkeySettings AttachHotkeys(IHotkeySettingsStore store)
    {
        _hotkeyStore = store;
        var s = store.Load();
        StartHotkeyText = s.StartHotkey;
        StopHotkeyText = s.StopHotkey;
        return s;
    }

    /// <summary>Called by the page after a successful capture — rebinds and persists the hotkey.</summary>
    public void SetStartHotkey(string comboText) => RebindHotkey(comboText, isStart: true);
    public void SetStopHotkey(string comboText) => RebindHotkey(comboText, isStart: false);

    private void RebindHotkey(string comboText, bool isStart)
    {
        // Text that fails to parse or is invalid leaves both fields and the stored hotkeys
        // unchanged. Valid text is stored in its Format() form.
        var parsed = HotkeyCombo.Parse(comboText);
        if (parsed is null || !parsed.IsValid) return; // bad format: leave the field as-is
        if (isStart) StartHotkeyText = parsed.Format(); else StopHotkeyText = parsed.Format();
        PersistAndApplyHotkeys();
    }

    [RelayCommand]
    private void ResetHotkeys()
    {
        StartHotkeyText = HotkeySettings.Default.StartHotkey;
        StopHotkeyText = HotkeySettings.Default.StopHotkey;
        PersistAndApplyHotkeys();
    }

    private void PersistAndApplyHotkeys()
    {
        // The clamped pair is written back to the fields, then saved and applied.
        var clamped = HotkeySettingsClamp.Apply(new HotkeySettings { StartHotkey = StartHotkeyText, StopHotkey = StopHotkeyText });
        StartHotkeyText = clamped.StartHotkey;
        StopHotkeyText = clamped.StopHotkey;
        _hotkeyStore?.Save(clamped);
        ApplyHotkeys(clamped); // host wires GlobalHotkeyService.Apply (no-op default here)
    }

    [RelayCommand]
    private void ShowAudio() => OpenAudioWindow();

    /// <summary>An explicit Play/Pause, so auto-play yields to it.</summary>
    [RelayCommand]
    private void AudioPlay()
    {
        // The playing flag comes from the controller after Play, so it stays false if playback did
        // not start.
        AudioManualOverride = true;
        _audio?.Play();
        IsAudioPlaying = _audio?.IsPlaying ?? false;
    }

    [RelayCommand]
    private void AudioPause()
    {
        AudioManualOverride = true;
        _audio?.Pause();
        IsAudioPlaying = false;
    }

    [RelayCommand]
    private void ApplyPreset(string name)
    {
        // An unknown name does nothing. Only base frequency, binaural volume and bar levels
        // change; bars past the preset's length keep their levels.
        var preset = AudioPresets.All.FirstOrDefault(x => x.Name == name);
        if (preset is null) return;

        // The guard stops each bar and property change from pushing and saving, so all of it is
        // pushed and saved once below.
        _applyingAudio = true;
        try
        {
            AudioBaseHz = preset.BaseHz;
            BinauralVolume = preset.BinauralVolume;
            for (var i = 0; i < Bars.Count && i < preset.BarLevels.Length; i++)
                Bars[i].Level = preset.BarLevels[i];
        }
        finally { _applyingAudio = false; }

        PushBars();
        if (_audio is not null) _audio.BinauralVolume = BinauralVolume;
        SaveAudio();
    }

    [RelayCommand]
    private void OpenAudioFolder() => OpenFolder(_audioFolder);

    [RelayCommand]
    private void RefreshAudioFiles()
    {
        try { if (!string.IsNullOrEmpty(_audioFolder)) Directory.CreateDirectory(_audioFolder); } catch { }
        // Updates the list in place instead of clearing it: it removes from the end so the indices
        // stay valid, then appends new files at the end.
        var files = ZalleRo.Client.Core.Audio.AudioFiles.Scan(_audioFolder);
        for (var i = AudioFiles.Count - 1; i >= 0; i--)
            if (!files.Contains(AudioFiles[i])) AudioFiles.RemoveAt(i);
        foreach (var f in files)
            if (!AudioFiles.Contains(f)) AudioFiles.Add(f);
    }

    [RelayCommand]
    private void ShowPopups() => OpenPopupsWindow();

    [RelayCommand]
    private void ShowThrone() => OpenThroneWindow();

    [RelayCommand]
    private void ShowSettings() => OpenSettingsWindow();

    [RelayCommand]
    private void ShowClaimPopup()
    {
        IsClaimPopupOpen = true;
    }

    [RelayCommand]
    private void HideClaimPopup()
    {
        IsClaimPopupOpen = false;
        ClaimInput = "";
        ClaimStatusText = "";
    }

    [RelayCommand]
    private async Task SubmitClaim()
    {
        // Nothing is sent while the input is blank or there is no hub. The input is trimmed before
        // it is sent.
        if (_hub is null || string.IsNullOrWhiteSpace(ClaimInput)) return;
        try
        {
            var result = await _hub.InvokeAsync<ClaimResult>("ClaimThrone", ClaimInput.Trim());
            // Any status other than the three handled here leaves the popup and status text
            // unchanged.
            if (result.Status == "Success")
            {
                IsClaimPopupOpen = false;
                ClaimInput = "";
                ClaimStatusText = "";
                await RefreshThroneState();
            }
            else if (result.Status == "AlreadyClaimed")
            {
                ClaimStatusText = "This username is already claimed by another user. Contact the operator.";
            }
            else if (result.Status == "YouAlreadyHaveClaim")
            {
                ClaimStatusText = "You already have a claimed username. Unclaim it first.";
            }
        }
        catch
        {
            // Any exception from the call or the follow-up refresh shows this message.
            ClaimStatusText = "Connection error — try again.";
        }
    }

    [RelayCommand]
    private async Task DoUnclaimThrone()
    {
        if (_hub is null) return;
        try
        {
            // The returned bool is not checked. The local state is cleared whenever the call
            // returns; if it throws, the state is left as it was.
            await _hub.InvokeAsync<bool>("UnclaimThrone");
            ThroneConnected = false;
            ThroneUsername = "";
            ThroneTotalText = "$0.00";
        }
        catch { }
    }

    [RelayCommand]
    private async Task SaveSpendingLimit()
    {
        if (_hub is null) return;
        // Example: 12.5 dollars becomes 1250 cents. Negative results are never sent; 0 reads back
        // as "No limit set".
        var cents = (long)Math.Round(SpendingLimitDollars * 100);
        if (cents < 0) return;
        try
        {
            var result = await _hub.InvokeAsync<SpendingLimitInfo>("SetSpendingLimit", cents);
            UpdateLimitDisplay(result);
        }
        catch { }
    }

    public async Task RefreshThroneState()
    {
        if (_hub is null) return;
        try
        {
            // Three calls in order: claim, limit, gift items. An exception stops the remaining
            // calls and is swallowed, leaving later values unchanged.
            var claim = await _hub.InvokeAsync<ThroneClaim?>("GetMyClaim");
            if (claim != null)
            {
                ThroneConnected = true;
                ThroneUsername = claim.ThroneUsername;
                ThroneTotalText = $"${claim.TotalGiftedCents / 100.0:F2}";
            }
            else
            {
                // ThroneTotalText is left as it was when there is no claim.
                ThroneConnected = false;
                ThroneUsername = "";
            }

            var limit = await _hub.InvokeAsync<SpendingLimitInfo>("GetSpendingLimit");
            UpdateLimitDisplay(limit);

            var items = await _hub.InvokeAsync<IReadOnlyList<GiftItemInfo>>("GetGiftItems");
            GiftItems.Clear();
            foreach (var item in items)
                GiftItems.Add(item);
        }
        catch { }
    }

    private void UpdateLimitDisplay(SpendingLimitInfo info)
    {
        // A LimitCents of 0 means no limit, and all three texts are reset.
        if (info.LimitCents == 0)
        {
            SpendingLimitText = "No limit set";
            RemainingBalanceText = "";
            LimitExplanation = "";
            return;
        }

        SpendingLimitText = $"Limit: ${info.LimitCents / 100.0:F2}";
        // Example: a limit of 5000 and spending of 1250 show "Limit: $50.00" and "Remaining:
        // $37.50". Remaining is not floored at zero.
        var remaining = info.LimitCents - info.SpentCents;
        RemainingBalanceText = $"Remaining: ${remaining / 100.0:F2}";

        // The pending raise is shown only when both the amount and its start time are present; the
        // time is converted to local time.
        if (info.PendingCents.HasValue && info.PendingActiveAt.HasValue)
        {
            LimitExplanation = $"Pending raise to ${info.PendingCents.Value / 100.0:F2} — active {info.PendingActiveAt.Value.ToLocalTime():g}";
        }
        else
        {
            LimitExplanation = "";
        }
    }

    public bool CanLaunchExtension => ThroneConnected && !ExtensionRunning && _hub is not null;

    [RelayCommand]
    private void LaunchExtension()
    {
        // ExtensionRunning is set before the window opens and cleared when it closes, so at most
        // one consent window is open at a time.
        if (CreateConsentWindow is null || ExtensionRunning) return;
        ExtensionRunning = true;
        var window = CreateConsentWindow();
        window.Closed += (_, _) => ExtensionRunning = false;
        window.Show();
    }
}

/*
 * Builds the whole client at startup and wires its parts together. It creates the core services
 * first, then the popup engine and the loop that drives it, then the main view model, whose
 * dialog, diagnostics, window-opening, audio and hotkey delegates are filled in here. Each loop
 * tick decides whether background audio should auto-play. Server, browser-extension and update
 * callbacks arrive on other threads and are passed to the UI thread through the dispatcher.
 * Closing the main window stops the engine and disposes the audio, bridge, browser and hotkey
 * objects, while the draggable mini-windows are tracked by key so each one exists at most once.
 */
using CommunityToolkit.Mvvm.Input;
using ZalleRo.Client.App.Audio;
using ZalleRo.Client.App.Browser;
using ZalleRo.Client.App.Engine;
using ZalleRo.Client.App.Extension;
using ZalleRo.Client.App.Platform;
using ZalleRo.Client.App.Popups;
using ZalleRo.Client.App.Server;
using ZalleRo.Client.App.Update;
using ZalleRo.Client.App.ViewModels;
using ZalleRo.Client.App.Windows;
using ZalleRo.Client.Core.Audio;
using ZalleRo.Client.Core.Cache;
using ZalleRo.Client.Core.Config;
using ZalleRo.Client.Core.Engine;
using ZalleRo.Client.Core.Identity;
using ZalleRo.Client.Core.Layout;
using ZalleRo.Client.Core.Random;
using ZalleRo.Client.Core.Time;
using System.Windows;
using System.Windows.Interop;

namespace ZalleRo.Client.App;

public partial class App : System.Windows.Application
{
    private ServerConnection? _serverConnection;
    private AppUpdater? _updater;
    private ExtensionBridge? _bridge;

    /// Mini-windows opened by the action buttons — one per app, draggable anywhere.
    private readonly Dictionary<string, Window> _miniApps = new();

    [STAThread]
    private static void Main(string[] args)
    {
        // Velopack's startup hook runs before the WPF application object exists, so install and
        // update hook invocations are handled before any window or service is created.
        Velopack.VelopackApp.Build().Run();
        App app = new App();
        app.InitializeComponent();
        app.Run();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // explicit, so closing the draggable mini-windows can never shut the app down
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        // The clock and random source are shared: the random source feeds the cache, placement and
        // shuffle order, and the clock feeds the burst controller and the auto-play timing below.
        SystemClock clock = new SystemClock();
        SystemRandomSource random = new SystemRandomSource();
        string cacheFolder = CachePaths.CacheFolder;
        FileImageCache cache = new FileImageCache(cacheFolder, random);
        JsonSettingsStore store = new JsonSettingsStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalleRo", "settings.json"));
        BurstController burst = new BurstController(clock);
        PlacementCalculator placement = new PlacementCalculator(random);
        WindowsMonitorProvider monitors = new WindowsMonitorProvider();
        WpfPopupSurface surface = new WpfPopupSurface();
        ShuffleBag order = new ShuffleBag(random);
        PopupEngine engine = new PopupEngine(burst, cache, placement, monitors, surface, order);
        EngineLoop loop = new EngineLoop(engine);

        // Each confirm delegate returns true only when the user clicks Yes, and ClearDecodedImages
        // lets the view model drop the surface's decoded images without holding a reference to the
        // surface.
        MainViewModel vm = new MainViewModel(engine, loop, store, cache, cacheFolder, monitors)
        {
            ConfirmClearCache = msg =>
                System.Windows.MessageBox.Show(msg, "Clear cache", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                == MessageBoxResult.Yes,
            ConfirmHighLoad = msg =>
                System.Windows.MessageBox.Show(msg, "Performance warning", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                == MessageBoxResult.Yes,
            ClearDecodedImages = () => surface.InvalidateImages(),
        };

        MainWindow window = new MainWindow { DataContext = vm };
        // Setting MainWindow matters twice: the OnMainWindowClose shutdown mode depends on it, and
        // OpenMiniApp positions new mini-windows relative to it.
        MainWindow = window;

        // always-on diagnostics: every line appended to the Log panel is also written to the
        // diagnostic log (reset each launch).
        DiagnosticLog.Reset();
        // One sink fans every diagnostic line out to both the Log panel and the log file; the
        // engine, surface and loop share it, and so does each consent window created later.
        Action<string> diag = line =>
        {
            vm.LogDiagnostic(line);
            DiagnosticLog.Write(line);
        };
        engine.LoopDiag = diag;
        surface.Diag = diag;
        loop.Diag = diag;

        // the draggable, resizable Popups window
        vm.OpenPopupsWindow = () => OpenMiniApp("popups", () => new PopupsWindow(),
            vm, o => vm.IsPopupsWindowOpen = o);

        // the draggable, resizable Throne window
        vm.OpenThroneWindow = () => OpenMiniApp("throne", () => new ThroneWindow(),
            vm, o => vm.IsThroneWindowOpen = o);

        // the draggable, resizable Settings window
        vm.OpenSettingsWindow = () => OpenMiniApp("settings", () => new SettingsWindow(),
            vm, o => vm.IsSettingsWindowOpen = o);

        // ── audio ──
        GiftSoundPlayer giftSound = new GiftSoundPlayer();
        vm.PlayGiftSound = v => giftSound.Play(v);

        // audio folder drop-zone: background audio files are dropped here (%AppData%\ZalleRo\audio)
        string roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string audioFolder = System.IO.Path.Combine(roamingFolder, "ZalleRo", "audio");
        // Any failure creating the folder or the README is swallowed, and the folder path is still
        // handed to the view model; the README is written only when it is absent, so it is not
        // rewritten on each launch.
        try
        {
            System.IO.Directory.CreateDirectory(audioFolder);
            string readme = System.IO.Path.Combine(audioFolder, "README.txt");
            if (!System.IO.File.Exists(readme))
                System.IO.File.WriteAllText(readme,
                    "Drop .mp3 or .wav files here to use them as ZalleRo background audio.\r\n" +
                    "They appear in the Audio window's file dropdown.\r\n");
        }
        catch { }

        JsonAudioSettingsStore audioStore = new JsonAudioSettingsStore(System.IO.Path.Combine(roamingFolder,
            "ZalleRo", "audio-settings.json"));
        AudioEngine audioEngine = new AudioEngine();
        vm.AttachAudio(audioStore, audioEngine, audioFolder, new NAudioDeviceProvider());
        vm.OpenAudioWindow = () => OpenMiniApp("audio", () => new AudioWindow(),
            vm, o => vm.IsAudioWindowOpen = o);

        // popup auto-on/off — Popups engine active OR window popups drawn → play; gone → fade out
        AutoPlayController autoPlay = new AutoPlayController(4000, 2000);
        bool prevPresent = false;
        // prevPresent is captured by the closure and carries across ticks, so the override is
        // cleared only on the edge where popups go from absent to present, e.g. ticks false, true,
        // true clear it once.
        loop.OnTick = () =>
        {
            bool present = engine.IsActive || surface.VisibleCount > 0;
            // a fresh burst re-enables automation even after a manual toggle
            if (present && !prevPresent)
                vm.AudioManualOverride = false;
            prevPresent = present;

            // While auto-play is off or the user has taken manual control, the controller is reset
            // and Update is skipped, so no play, fade or stop happens on that tick.
            if (!vm.AutoPlayWithPopups || vm.AudioManualOverride)
            {
                autoPlay.Reset();
                return;
            }
            // Start plays and marks audio as playing; BeginFade only starts a 2000 ms fade and
            // leaves IsAudioPlaying true; Stop pauses and clears the flag. Any other result
            // changes nothing.
            switch (autoPlay.Update(present, clock.NowMs))
            {
                case AutoPlayAction.Start:
                    audioEngine.Play();
                    vm.IsAudioPlaying = true;
                    break;
                case AutoPlayAction.BeginFade:
                    audioEngine.FadeOutAndStop(2000);
                    break;
                case AutoPlayAction.Stop:
                    audioEngine.Pause();
                    vm.IsAudioPlaying = false;
                    break;
            }
        };
        window.Closed += (_, _) => { engine.Stop(); audioEngine.Dispose(); };

        // ── networking ──
        string serverUrl = ServerEndpoint.Resolve(Environment.GetEnvironmentVariable);

        // Every server callback goes through Dispatcher.Invoke, so the view model is only touched
        // on the UI thread and the calling thread waits until the handler finishes. The hub is
        // handed to the view model before StartAsync, which is not awaited.
        string identity = ClientIdentity.GetOrCreate();
        ServerConnection connection = new ServerConnection(serverUrl, identity,
            onGift: (ms, gift) => Dispatcher.Invoke(() => vm.OnServerGift(ms, gift)),
            onCaps: caps => Dispatcher.Invoke(() => vm.OnServerCaps(caps)),
            onStop: () => Dispatcher.Invoke(vm.OnServerStop),
            onStatus: st => Dispatcher.Invoke(() => vm.SetConnectionStatus(st)),
            onStats: stats => Dispatcher.Invoke(() => vm.OnServerStats(stats)),
            onTemplates: t => Dispatcher.Invoke(() => vm.OnLogTemplates(t)));
        _serverConnection = connection;
        vm.SetHub(connection.Connection);
        connection.StartAsync();

        // live Throne state: an early fetch shortly after startup
        System.Threading.Tasks.Task.Run(async () =>
        {
            // This fetch runs off the UI thread, is not awaited, and switches back to the
            // dispatcher only for the refresh itself, 2 seconds after startup.
            await System.Threading.Tasks.Task.Delay(2000);
            Dispatcher.Invoke(() => vm.RefreshThroneState());
        });

        // The bridge starts without being awaited and is disposed when the main window closes.
        ExtensionBridge bridge = new ExtensionBridge();
        bridge.StartAsync();
        window.Closed += (_, _) => bridge.Dispose();
        _bridge = bridge;

        ManagedBrowser browserHost = new ManagedBrowser(null, null, null);
        window.Closed += (_, _) => browserHost.Dispose();

        string wishlistUrl = CreatorEndpoint.WishlistUrl(Environment.GetEnvironmentVariable);

        // Each call builds a new consent window owned by the main window, sharing the one
        // connection, bridge, browser host and diagnostic sink.
        vm.CreateConsentWindow = () => new ConsentWindow(connection.Connection, bridge, browserHost,
            wishlistUrl, CreatorEndpoint.ProfileUrl)
        {
            Owner = window,
            Diag = diag,
        };

        // The window is shown before hotkey setup because WindowInteropHelper.Handle is zero until
        // the window's native handle exists.
        window.Show();

        // ── global hotkeys (user-rebindable) ──
        JsonHotkeySettingsStore hotkeyStore = new(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalleRo", "hotkeys.json"));
        // If anything in the block below throws, hotkeys are simply absent and vm.ApplyHotkeys is
        // left unassigned.
        HotkeySettings savedHotkeys = vm.AttachHotkeys(hotkeyStore);
        try
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Hotkeys go through CanExecute first, so they obey the same enablement as the Start
            // and Stop buttons.
            GlobalHotkeyService hotkeys = new(hwnd,
                onStart: () => { if (vm.StartCommand.CanExecute(null)) vm.StartCommand.Execute(null); },
                onStop: () => { if (vm.StopCommand.CanExecute(null)) vm.StopCommand.Execute(null); });
            vm.ApplyHotkeys = s => hotkeys.Apply(s);
            hotkeys.Apply(savedHotkeys);
            window.Closed += (_, _) => hotkeys.Dispose();
        }
        catch { /* hotkeys unavailable */ }

        // UpdateReady is marshalled to the UI thread, a downloaded update is applied in the Exit
        // handler, and the check runs without being awaited; exceptions thrown while setting this
        // up are swallowed.
        try
        {
            AppUpdater updater = new AppUpdater(Environment.GetEnvironmentVariable);
            updater.UpdateReady += () => Dispatcher.Invoke(vm.SetUpdateReady);
            // apply a downloaded update when the app exits (next launch runs the new version)
            Exit += (_, _) => updater.ApplyIfPendingOnExit();
            _updater = updater;
            updater.CheckAndDownloadAsync();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Opens (or brings to front) the draggable mini-window for one action button.
    /// </summary>
    private void OpenMiniApp(string key, System.Func<Window> create, MainViewModel vm, System.Action<bool> setOpen)
    {
        // A window already open for this key is restored if minimized and activated instead of
        // being created again.
        if (_miniApps.TryGetValue(key, out Window? existing))
        {
            if (existing.WindowState == WindowState.Minimized)
                existing.WindowState = WindowState.Normal;
            existing.Activate();
            return;
        }

        Window miniApp = create();
        miniApp.DataContext = vm;
        if (MainWindow is { } main)
        {
            miniApp.WindowStartupLocation = WindowStartupLocation.Manual;
            // New windows cascade to the right of the main window: with the main window at Left
            // 100 and Width 400, the first opens at Left 506, Top main.Top, and the second at 532,
            // Top + 26. The count covers only currently open windows, so offsets repeat after one
            // closes.
            int offset = _miniApps.Count * 26;
            miniApp.Left = main.Left + main.Width + 6 + offset;
            miniApp.Top = main.Top + offset;
        }
        // The window is registered before Show, and its Closed handler removes the key and clears
        // the open flag so the next click creates a fresh window.
        _miniApps[key] = miniApp;
        setOpen(true);
        miniApp.Closed += (_, _) => { _miniApps.Remove(key); setOpen(false); };
        miniApp.Show();
    }
}

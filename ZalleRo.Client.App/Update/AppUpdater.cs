using Velopack;

namespace ZalleRo.Client.App.Update;

/// <summary>
/// Self-update through Velopack: checks the feed, downloads a newer release and applies it when
/// the app exits. An app that Velopack did not install, or any failure, skips the update quietly.
/// </summary>
public sealed class AppUpdater
{
    /// <summary>Default release feed.</summary>
    public const string DefaultFeed = "https://updates.zallero.example/releases";

    private readonly UpdateManager _manager;
    private VelopackAsset? _pending;

    /// <summary>Raised once a downloaded update waits to be applied on exit.</summary>
    public event Action? UpdateReady;

    /// <summary>The feed (a URL or a folder) comes from <c>ZALLERO_UPDATE_URL</c>, else the default.</summary>
    public AppUpdater(Func<string, string?> getEnvironmentVariable)
    {
        var feed = getEnvironmentVariable("ZALLERO_UPDATE_URL");
        _manager = new UpdateManager(string.IsNullOrWhiteSpace(feed) ? DefaultFeed : feed.Trim());
    }

    public async Task CheckAndDownloadAsync()
    {
        try
        {
            if (!_manager.IsInstalled) return;
            var update = await _manager.CheckForUpdatesAsync();
            if (update is null) return;
            await _manager.DownloadUpdatesAsync(update);
            _pending = update.TargetFullRelease;
            UpdateReady?.Invoke();
        }
        catch { /* no update this run */ }
    }

    /// <summary>Hands a downloaded update to Velopack's updater, which applies it once this process exits.</summary>
    public void ApplyIfPendingOnExit()
    {
        try
        {
            var pending = _pending ?? _manager.UpdatePendingRestart;
            if (pending is not null) _manager.WaitExitThenApplyUpdates(pending, silent: true, restart: false);
        }
        catch { /* no update this run */ }
    }
}

using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using ZalleRo.Client.Core.Browser;

namespace ZalleRo.Client.App.Browser;

/// <summary>
/// Manages the Chrome-for-Testing browser that carries the Desktop Companion extension.
/// </summary>
public sealed class ManagedBrowser : IDisposable
{
    private readonly string _installRoot;
    private readonly string _extensionPath;
    private readonly string _userDataDir;
    private Process? _process;

    public ManagedBrowser(string? installRoot = null, string? extensionPath = null, string? userDataDir = null)
    {
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _installRoot = installRoot ?? Path.Combine(local, "ZalleRo", "chromium");
        _extensionPath = extensionPath ?? Path.Combine(AppContext.BaseDirectory, "ZalleRo.Extension");
        _userDataDir = userDataDir ?? Path.Combine(local, "ZalleRo", "browser-profile");
    }

    /// <summary>
    /// Returns the first version folder under the install root that holds chrome-win64\chrome.exe.
    /// When several versions exist, enumeration order decides which one wins. Returns null if the
    /// root is missing or no folder qualifies.
    /// </summary>
    private string? FindChromeExe()
    {
        if (!Directory.Exists(_installRoot)) return null;
        foreach (var dir in Directory.EnumerateDirectories(_installRoot))
        {
            var exe = Path.Combine(dir, "chrome-win64", "chrome.exe");
            if (File.Exists(exe)) return exe;
        }
        return null;
    }

    /// <summary>
    /// This rescans the disk on every read, so an install that was added or deleted shows up
    /// without a restart.
    /// </summary>
    public bool IsInstalled => FindChromeExe() is not null;

    /// <summary>Downloads + installs Chrome-for-Testing if it isn't installed. progress: 0..1.</summary>
    public async Task EnsureReadyAsync(IProgress<double>? progress = null, CancellationToken ct = default)
    {
        // An existing install means no network access at all, including no feed lookup.
        if (IsInstalled) return;

        using var http = new HttpClient();
        var json = await http.GetStringAsync("https://googlechromelabs.github.io/chrome-for-testing/last-known-good-versions-with-downloads.json", ct);
        var dl = ChromeForTestingFeed.ResolveStableWin64(json);

        // Each version extracts into its own folder named after the feed's version, and the zip
        // sits beside it as "<version>.zip".
        var versionDir = Path.Combine(_installRoot, dl.Version);
        var zipPath = versionDir + ".zip";
        Directory.CreateDirectory(_installRoot);
        try
        {
            using (var resp = await http.GetAsync(dl.Url, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                resp.EnsureSuccessStatusCode();
                // Without a Content-Length this is -1, and progress is then never reported.
                var total = resp.Content.Headers.ContentLength ?? -1L;
                await using var src = await resp.Content.ReadAsStreamAsync(ct);
                await using var dst = File.Create(zipPath);
                var buffer = new byte[81920];
                long read = 0;
                int n;
                while ((n = await src.ReadAsync(buffer, ct)) > 0)
                {
                    await dst.WriteAsync(buffer.AsMemory(0, n), ct);
                    read += n;
                    // For example, 40 MB read of a 160 MB download reports 0.25.
                    if (total > 0) progress?.Report(read / (double)total);
                }
            }

            // Leftovers from an earlier attempt at the same version are removed first, because
            // extraction throws on files that already exist.
            if (Directory.Exists(versionDir)) Directory.Delete(versionDir, true);
            ZipFile.ExtractToDirectory(zipPath, versionDir);

            // The same layout that FindChromeExe looks for, so a folder passing this check is one
            // the finder will pick up.
            var exe = Path.Combine(versionDir, "chrome-win64", "chrome.exe");
            if (!File.Exists(exe))
                throw new InvalidOperationException("Chrome for Testing extraction did not produce chrome.exe.");
        }
        catch
        {
            // A partial version dir must not survive as a broken install the finder can later pick up.
            try { if (Directory.Exists(versionDir)) Directory.Delete(versionDir, true); } catch { }
            throw;
        }
        finally
        {
            // The zip is removed on success and failure alike; a failed delete is ignored.
            try { if (File.Exists(zipPath)) File.Delete(zipPath); } catch { }
        }
    }

    /// <summary>
    /// Opens the web UI in Chrome for Testing with the extension loaded via `--load-extension`
    /// + `--disable-extensions-except`. If the browser is already running, a second launch on
    /// the same profile hands the URL to the running instance.
    /// </summary>
    public Task LaunchAsync(string url)
    {
        // Only a process this instance started counts as running; anything else takes the
        // fresh-launch path below.
        if (_process is { HasExited: false })
        {
            // Chrome is already running: a launch on the same profile forwards the URL to it.
            var spawnArgs = new ProcessStartInfo
            {
                FileName = FindChromeExe(),
                UseShellExecute = false,
            };
            // This must name the running instance's profile so Chrome forwards the URL instead of
            // starting a separate browser.
            spawnArgs.ArgumentList.Add($"--user-data-dir={_userDataDir}");
            spawnArgs.ArgumentList.Add(url);
            using (Process.Start(spawnArgs)) { }
            return Task.CompletedTask;
        }

        var chrome = FindChromeExe() ?? throw new InvalidOperationException("Chrome for Testing is not installed.");
        Directory.CreateDirectory(_userDataDir);
        // Runs before Process.Start so Chrome reads the patched Preferences.
        MarkCleanExit();
        var psi = new ProcessStartInfo
        {
            FileName = chrome,
            UseShellExecute = false,
        };
        // ArgumentList quotes each entry, so paths with spaces stay one argument. The extension
        // path goes to both flags, so it is the only extension loaded.
        foreach (var arg in new[]
                 {
                     $"--load-extension={_extensionPath}",
                     $"--disable-extensions-except={_extensionPath}",
                     "--disable-features=LocalNetworkAccessChecks,BlockInsecurePrivateNetworkRequests,PrivateNetworkAccessChecks",
                     $"--user-data-dir={_userDataDir}",
                     "--no-first-run",
                     "--no-default-browser-check",
                     "--hide-crash-restore-bubble",
                     url,
                 })
            psi.ArgumentList.Add(arg);
        _process = Process.Start(psi);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Patches the profile's Preferences so Chrome doesn't treat the previous session as crashed
    /// and offer to restore it. Runs before every fresh launch.
    /// </summary>
    private void MarkCleanExit()
    {
        try
        {
            var prefsPath = Path.Combine(_userDataDir, "Default", "Preferences");

            if (!File.Exists(prefsPath)) return;

            var json = File.ReadAllText(prefsPath);
            // A plain text match that only hits the compact no-space form. If nothing matches, the
            // file is rewritten unchanged.
            json = json.Replace("\"exit_type\":\"Crashed\"", "\"exit_type\":\"Normal\"");
            json = json.Replace("\"exited_cleanly\":false", "\"exited_cleanly\":true");
            File.WriteAllText(prefsPath, json);
        }
        catch { /* best effort — a failed patch must not block the launch */ }
    }

    public void Stop()
    {
        // Kill(true) takes the whole process tree, since Chrome runs child processes; an
        // already-exited process is ignored.
        try { if (_process is { HasExited: false }) _process.Kill(true); } catch { }
        _process?.Dispose();
        _process = null;
    }

    public void Dispose() => Stop();
}

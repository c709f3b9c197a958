/*
 * Runs a staged consent and purchase flow over a SignalR hub connection and the extension
 * WebSocket bridge. On load it starts a ten-second countdown and fetches the spending limit, any
 * saved claim and the gift list. It then makes sure the managed browser is installed and launches
 * it at the profile URL. Accept opens the item and count picker, whose total is checked against
 * the remaining limit; Confirm asks the hub for batch approval and sends a start-batch message
 * through the bridge. Bridge messages then drive the status text, the progress text and closing.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZalleRo.Client.App.Browser;
using ZalleRo.Client.App.Theming;
using ZalleRo.Client.Core.Identity;
using ZalleRo.Shared;
using Microsoft.AspNetCore.SignalR.Client;

namespace ZalleRo.Client.App.Extension;

/// <summary>
/// Consent + purchase window for the built-in managed browser. First shows
/// the consent text with a countdown before Accept is selectable, then
/// auto-claims the linked Throne account and shows the number picker,
/// followed by live progress.
/// </summary>
public partial class ConsentWindow : ChromeWindow
{
    /// <summary>
    /// Seconds before Accept can be enabled; each tick of the one-second timer counts down from
    /// this value.
    /// </summary>
    private const int CountdownSeconds = 10;

    private readonly HubConnection _hub;
    private readonly ExtensionBridge _bridge;
    private readonly ManagedBrowser _browser;
    private readonly string _wishlistUrl;
    private readonly string _profileUrl;
    private readonly DispatcherTimer _countdownTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Cleared only by an extension error message, so closing the window then leaves the browser
    /// open for inspection.
    /// </summary>
    private bool _stopBrowserOnClose = true;
    private int _remainingSeconds = CountdownSeconds;

    /// <summary>Optional diagnostics sink.</summary>
    public Action<string> Diag { get; set; } = static _ => { };
    /// <summary>
    /// Zero placeholder until the hub replies, and also the fallback when that call fails; a zero
    /// limit keeps Accept disabled.
    /// </summary>
    private SpendingLimitInfo _limit = new(0, 0, null, null);
    private string? _throneUsername;
    /// <summary>
    /// Set only from the identity bridge message; when present, auto-claim uses the verified claim
    /// call instead of the username-only one.
    /// </summary>
    private string? _throneUserId;
    /// <summary>
    /// Set on close so that browser preparation still in progress stops updating panels or
    /// launching the browser.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Total in cents from the last RecomputeTotal; Confirm sends this value to the hub for
    /// approval.
    /// </summary>
    private long _batchTotal;

    public ConsentWindow(HubConnection hub, ExtensionBridge bridge, ManagedBrowser browser, string wishlistUrl, string profileUrl)
    {
        _hub = hub;
        _bridge = bridge;
        _browser = browser;
        _wishlistUrl = wishlistUrl;
        _profileUrl = profileUrl;
        InitializeComponent();
        // Hub and bridge work waits for Loaded, so the XAML controls exist before any results are
        // written to them.
        Loaded += OnLoaded;
        Closed += OnClosed;
        _countdownTimer.Tick += OnCountdownTick;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removed again in OnClosed, so bridge messages reach this window only while it is open.
        _bridge.MessageReceived += OnBridgeMessage;
        UpdateCountdownText();
        _countdownTimer.Start();

        try
        {
            _limit = await _hub.InvokeAsync<SpendingLimitInfo>("GetSpendingLimit");
        }
        catch { _limit = new(0, 0, null, null); }
        // A zero or negative limit, including the fallback after a failed call, shows the warning
        // and leaves Accept disabled through UpdateAcceptEnabled.
        if (_limit.LimitCents <= 0)
        {
            NoLimitWarning.Visibility = Visibility.Visible;
            LimitText.Text = "";
        }
        else
        {
            // Example: a limit of 5000 and 1250 spent displays a limit of $50.00 with $37.50
            // remaining.
            var remaining = _limit.LimitCents - _limit.SpentCents;
            LimitText.Text = $"Your current limit: ${_limit.LimitCents / 100.0:F2} (remaining ${remaining / 100.0:F2}).";
        }
        UpdateAcceptEnabled();

        // Show a previously linked Throne username immediately; the page
        // will confirm via the identity message once it connects.
        try
        {
            var existing = await _hub.InvokeAsync<ThroneClaim?>("GetMyClaim");
            if (existing is not null)
            {
                _throneUsername = existing.ThroneUsername;
                ConnectionStatusText.Text = $"Signed in as {_throneUsername} (saved).";
            }
        }
        catch { }

        try
        {
            // If this call fails, the combo box stays empty and Confirm can never be enabled.
            var items = await _hub.InvokeAsync<IReadOnlyList<GiftItemInfo>>("GetGiftItems");
            foreach (var item in items)
                ItemComboBox.Items.Add(new GiftItemDisplay { Item = item });
            if (ItemComboBox.Items.Count > 0) ItemComboBox.SelectedIndex = 0;
        }
        catch { }

        // Runs last, so the limit, claim and item list are in place before the browser starts
        // sending bridge messages.
        await PrepareBrowserAsync();
    }

    private async Task PrepareBrowserAsync()
    {
        // The Chromium runtime is a one-time download. Until it's
        // in place neither the consent/purchase flow nor the sign-in
        // profile can run, so gate on it before launching anything.
        if (!_browser.IsInstalled)
        {
            // Swaps the consent panel for a download panel; p is a fraction, so 0.42 displays as
            // 42%.
            ConsentPanel.Visibility = Visibility.Collapsed;
            PreparingPanel.Visibility = Visibility.Visible;
            var progress = new Progress<double>(p =>
            {
                PreparingBar.Value = p;
                PreparingSub.Text = $"Downloading… {p * 100:0}%";
            });
            try { await _browser.EnsureReadyAsync(progress); }
            catch
            {
                // On failure the preparing panel stays visible with this message, and the browser
                // is never launched.
                PreparingText.Text = "Couldn't set up the browser. Close and try again.";
                PreparingSub.Text = "";
                return;
            }
            // The window may have closed during the download; returning here avoids touching
            // panels or launching the browser afterwards.
            if (_closed) return;
            PreparingPanel.Visibility = Visibility.Collapsed;
            ConsentPanel.Visibility = Visibility.Visible;
        }

        if (_closed) return;
        // The browser opens at the profile URL; the wishlist URL travels later inside the
        // start-batch message.
        try { await _browser.LaunchAsync(_profileUrl); }
        catch { ConnectionStatusText.Text = "Couldn't open the browser window."; return; }
        ConnectionStatusText.Text = "Waiting for the Throne browser to connect…";
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Set first, so a pending PrepareBrowserAsync continuation sees it and returns.
        _closed = true;
        _bridge.MessageReceived -= OnBridgeMessage;
        _countdownTimer.Stop();
        _countdownTimer.Tick -= OnCountdownTick;
        if (_stopBrowserOnClose)
        {
            // Failures while stopping the browser are ignored, so closing always completes.
            try { _browser.Stop(); } catch { }
        }
    }

    private void OnCountdownTick(object? sender, EventArgs e)
    {
        // Clamped at zero with the timer stopped; from then on the text stays empty and Accept
        // depends only on the limit.
        _remainingSeconds--;
        if (_remainingSeconds <= 0) { _remainingSeconds = 0; _countdownTimer.Stop(); }
        UpdateCountdownText();
        UpdateAcceptEnabled();
    }

    private void UpdateCountdownText() =>
        CountdownText.Text = _remainingSeconds > 0
            ? $"Please read the above. Accept available in {_remainingSeconds}s."
            : "";

    /// <summary>
    /// Accept needs both a finished countdown and a positive spending limit; this runs on each tick
    /// and again once the limit has loaded.
    /// </summary>
    private void UpdateAcceptEnabled() => AcceptButton.IsEnabled = _remainingSeconds <= 0 && _limit.LimitCents > 0;

    private void OnAcceptClicked(object sender, RoutedEventArgs e)
    {
        ConsentPanel.Visibility = Visibility.Collapsed;
        SelectionPanel.Visibility = Visibility.Visible;
        // Computes the total right away, so Confirm's state matches the current selection.
        RecomputeTotal();
    }

    private void OnDeclineClicked(object sender, RoutedEventArgs e) => Close();

    private async void OnSignOutClicked(object sender, RoutedEventArgs e)
    {
        // The username is cleared only after the hub confirms the unclaim; the recompute then
        // disables Confirm until a new identity message arrives.
        try { await _hub.InvokeAsync<bool>("UnclaimThrone"); }
        catch { ConnectionStatusText.Text = "Connection error — try again."; return; }
        _throneUsername = null;
        ConnectionStatusText.Text = "Signed out. Log in to Throne in the browser window and reload the page.";
        RecomputeTotal();
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) => RecomputeTotal();
    private void OnCountChanged(object sender, TextChangedEventArgs e) => RecomputeTotal();

    /// <summary>
    /// Returns false when no item is selected or the count text is not an integer of at least 1,
    /// for example empty text, letters or 0.
    /// </summary>
    private bool TryGetSelection(out GiftItemInfo? item, out int count)
    {
        item = null;
        count = 0;

        var selected = ItemComboBox.SelectedItem as GiftItemDisplay;
        if (selected is null) return false;
        if (!int.TryParse(CountBox.Text, out count) || count < 1) return false;

        item = selected.Item;
        return true;
    }

    private void RecomputeTotal()
    {
        // TotalText can still be null while the XAML is being built, when change events may
        // already fire; this check skips those calls.
        if (TotalText is null) return;

        if (!TryGetSelection(out var item, out var count) || item is null)
        {
            TotalText.Text = "";
            ExceedsLimitText.Visibility = Visibility.Collapsed;
            ConfirmButton.IsEnabled = false;
            return;
        }

        // Example: a price of 1999 cents times a count of 3 gives 5997, shown as $59.97.
        _batchTotal = item.PriceCents * count;
        TotalText.Text = $"{item.ItemName} × {count} = ${_batchTotal / 100.0:F2}";

        // Example: with 5000 remaining and a total of 5997, the overage is 997 cents, shown as
        // $9.97, and Confirm is disabled.
        var remaining = _limit.LimitCents - _limit.SpentCents;
        if (_batchTotal > remaining)
        {
            var over = (_batchTotal - remaining) / 100.0;
            ExceedsLimitText.Text = $"This would exceed your limit by ${over:F2}. Reduce the count or lower the gift.";
            ExceedsLimitText.Visibility = Visibility.Visible;
            ConfirmButton.IsEnabled = false;
            return;
        }

        ExceedsLimitText.Visibility = Visibility.Collapsed;
        // A total within the limit still needs a known Throne username, from either a saved claim
        // or an identity message.
        ConfirmButton.IsEnabled = _throneUsername is not null;
    }

    /// <summary>
    /// Links the Throne account on the hub only when the hub reports no claim yet, and prefers the
    /// verified call when a user ID arrived. The claim result is not inspected, and failures are
    /// ignored.
    /// </summary>
    private async Task AutoClaimAsync()
    {
        if (_throneUsername is null) return;
        try
        { 
            var mine = await _hub.InvokeAsync<ThroneClaim?>("GetMyClaim");
            if (mine is null)
            {
                if (_throneUserId is not null)
                    await _hub.InvokeAsync<ClaimResult>("ClaimThroneVerified", _throneUsername, _throneUserId);
                else
                    await _hub.InvokeAsync<ClaimResult>("ClaimThrone", _throneUsername);
            }
        }
        catch
        {
        }
    }

    private async void OnConfirmClicked(object sender, RoutedEventArgs e)
    {
        // The hub approves or denies the client-computed total. A non-Approved status shows the
        // reason and keeps the picker open, while a failed hub call closes the window.
        if (!TryGetSelection(out var item, out var count) || item is null) return;

        BatchApproval approval;
        try
        { 
            approval = await _hub.InvokeAsync<BatchApproval>("RequestBatchApproval", item.ItemName, count, _batchTotal);
        }
        catch
        {
            Close();
            return;
        }

        if (approval.Status != "Approved")
        {
            ExceedsLimitText.Text = approval.Reason ?? "Request denied.";
            ExceedsLimitText.Visibility = Visibility.Visible;
            return;
        }

        // Stays zero when the claim lookup fails or no claim exists.
        long serverTotal = 0;
        try
        {
            var claim = await _hub.InvokeAsync<ThroneClaim?>("GetMyClaim");
            serverTotal = claim?.TotalGiftedCents ?? 0;
        }
        catch { }

        // The local first-purchase flag for this username and the server's gifted total go to
        // IsFirstManual; its result is sent as isFirstPurchase.
        var isFirstManual = FirstPurchaseFlag.IsFirstManual(
            _throneUsername is not null && FirstPurchaseFlag.IsSet(_throneUsername, null),
            serverTotal);

        SelectionPanel.Visibility = Visibility.Collapsed;
        ProgressPanel.Visibility = Visibility.Visible;
        ProgressText.Text = $"Purchasing {item.ItemName}... 0 of {count}";

        // The anonymous object's property names become the JSON keys the extension reads, so
        // renaming them changes the message format.
        var message = JsonSerializer.Serialize(new
        {
            action = "start-batch",
            itemName = item.ItemName,
            count,
            wishlistUrl = _wishlistUrl,
            isFirstPurchase = isFirstManual
        });
        // The bridge drops the message when no extension socket is open.
        await _bridge.SendAsync(message);
    }

    /// <summary>
    /// Only asks the extension to stop; the window closes when a batch-stopped or batch-complete
    /// message comes back.
    /// </summary>
    private async void OnStopClicked(object sender, RoutedEventArgs e)
    {
        var msg = JsonSerializer.Serialize(new { action = "stop" });
        await _bridge.SendAsync(msg);
    }

    private void OnBridgeMessage(string json)
    {
        // Bridge messages arrive from a background receive loop, so parsing and control updates
        // run on the UI thread; text that is not valid JSON is ignored.
        Dispatcher.Invoke(() =>
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch { return; }

            using (doc)
            {
                var root = doc.RootElement;
                // A missing action becomes null and matches no case.
                var action = root.TryGetProperty("action", out var a) ? a.GetString() : null;

                switch (action)
                {
                    case "diag":
                        var code = root.TryGetProperty("code", out var dc) ? dc.GetString() : null;
                        var diagMessage = root.TryGetProperty("message", out var dm) ? dm.GetString() : "";
                        // Diagnostics without a code are dropped.
                        if (code is not null) Diag(code + ": " + diagMessage);
                        break;

                    case "connected":
                        ConnectionStatusText.Text = "Browser connected. Waiting for Throne login…";
                        break;
                    case "not-logged-in":
                        ConnectionStatusText.Text = "Log in to Throne in the browser window to continue.";
                        break;
                    case "identity":
                        // Both fields are replaced on every identity message, so a message without
                        // userId clears one stored earlier.
                        _throneUsername = root.TryGetProperty("username", out var u) ? u.GetString() : null;
                        _throneUserId = root.TryGetProperty("userId", out var id) ? id.GetString() : null;
                        ConnectionStatusText.Text = _throneUsername is null ? "Connected." : $"Connected as {_throneUsername}.";
                        // Fire-and-forget: the claim runs in the background while the total is
                        // recomputed at once, so Confirm can be enabled.
                        _ = AutoClaimAsync();
                        RecomputeTotal();
                        break;
                    case "awaiting-first-payment":
                        ProgressText.Text = "Waiting for you to click Pay Now...";
                        break;
                    case "purchase-complete":
                        // Missing fields fall back to 0 and "item", so the progress text still
                        // renders.
                        var index = root.TryGetProperty("index", out var idx) ? idx.GetInt32() : 0;
                        var of = root.TryGetProperty("of", out var tot) ? tot.GetInt32() : 0;
                        var item = root.TryGetProperty("item", out var it) ? it.GetString() : "item";
                        ProgressText.Text = $"Purchasing {item}... {index} of {of}";
                        // Records the first-purchase flag for this username after each completed
                        // purchase.
                        if (_throneUsername is not null)
                            FirstPurchaseFlag.Mark(_throneUsername, null);
                        break;
                    case "error":
                        var errMsg = root.TryGetProperty("message", out var em) ? em.GetString() : null;
                        ProgressText.Text = "Extension error: " + (errMsg ?? "unknown") + "\n(browser left open so you can inspect it)";
                        _stopBrowserOnClose = false;
                        break;
                    case "batch-stopped":
                    case "batch-complete":
                        // Either terminal message closes the window, which also stops the browser
                        // unless an error cleared that flag.
                        Close();
                        break;
                }
            }
        });
    }

    /// <summary>
    /// Combo box entry whose Display text shows the name and price; 2500 cents shows as $25.00.
    /// </summary>
    private sealed class GiftItemDisplay
    {
        public required GiftItemInfo Item { get; init; }
        public string Display => $"{Item.ItemName} — ${Item.PriceCents / 100.0:F2}";
    }
}

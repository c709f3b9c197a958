/*
 * Lets the user record start and stop hotkeys by clicking a Set button and then pressing a key
 * combination. Clicking stores which hotkey is being captured and which button started it. The
 * window's preview key handler then intercepts key presses: Escape cancels the capture, and a
 * valid combo is formatted and passed to the MainViewModel data context. Any other press is
 * swallowed while the capture stays open.
 */
using ZalleRo.Client.App.Theming;
using ZalleRo.Client.App.ViewModels;
using ZalleRo.Client.Core.Input;

using ZalleRo.Client.App.Platform;


namespace ZalleRo.Client.App.Windows;

public partial class SettingsWindow : ChromeWindow
{
    private string? _capturing;
    private System.Windows.Controls.Button? _captureButton;
    public SettingsWindow()
    {
        InitializeComponent();
    }

    private void SetStartKey_Click(object sender, System.Windows.RoutedEventArgs e) => BeginCapture("start", SetStartKeyButton);
    private void SetStopKey_Click(object sender, System.Windows.RoutedEventArgs e) => BeginCapture("stop", SetStopKeyButton);

    private void BeginCapture(string which, System.Windows.Controls.Button button)
    {
        // Restores the label of any previous button first, so only one capture is active at a
        // time.
        CancelCapture();
        _capturing = which;
        _captureButton = button;
        button.Content = "Press keys…";
        System.Windows.Input.Keyboard.Focus(button);
    }

    private void CancelCapture()
    {
        if (_captureButton != null) _captureButton.Content = "Set";
        _capturing = null;
        _captureButton = null;
    }

    protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
    {
        if (_capturing == null)
        {
            base.OnPreviewKeyDown(e);
            return;
        }

        // Alt combos arrive as SystemKey.
        var raw = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;
        if (raw == System.Windows.Input.Key.Escape)
        {
            CancelCapture();
            e.Handled = true;
            return;
        }

        var combo = HotkeyInterop.FromKeyPress(raw, System.Windows.Input.Keyboard.Modifiers);
        // A null result still swallows the key but leaves the capture open, so the user can keep
        // pressing keys.
        if (combo == null) { e.Handled = true; return; }

        if (combo.IsValid && DataContext is MainViewModel vm)
        {
            if (_capturing == "start") vm.SetStartHotkey(combo.Format());
            else vm.SetStopHotkey(combo.Format());
            CancelCapture();
        }
        e.Handled = true;
    }
}

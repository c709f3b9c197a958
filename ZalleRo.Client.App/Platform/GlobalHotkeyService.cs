/*
 * Registers two system-wide hotkeys, start and stop, against one WPF window and turns each
 * WM_HOTKEY message for them into a callback. The constructor hooks the window's message loop
 * through its HwndSource. Apply parses each combo text, converts it with HotkeyInterop, and
 * registers it with RegisterHotKey under a fixed id. WndProc matches the id in wParam to choose
 * the callback. Apply clears both ids before registering, so it can be called again whenever the
 * settings change, and Dispose unregisters both ids and removes the hook.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ZalleRo.Client.Core.Config;
using ZalleRo.Client.Core.Input;

namespace ZalleRo.Client.App.Platform;

/// <summary>
/// Registers the start and stop hotkeys on one window with Win32 RegisterHotKey and calls back
/// on WM_HOTKEY. Each Apply registers the two combos anew.
/// </summary>
public sealed class GlobalHotkeyService : IDisposable
{
    private const int WM_HOTKEY = 0x0312;
    /// <summary>
    /// Windows then sends no repeated WM_HOTKEY while the combo is held down, so one press gives
    /// one callback.
    /// </summary>
    private const uint MOD_NOREPEAT = 0x4000;
    /// <summary>
    /// These ids come back in WM_HOTKEY's wParam and are the only way WndProc tells the two hotkeys
    /// apart, so they must differ.
    /// </summary>
    private const int StartId = 0x5A01;
    private const int StopId = 0x5A02;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hwnd, int id, uint modifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hwnd, int id);

    private readonly IntPtr _hwnd;
    private readonly Action _onStart;
    private readonly Action _onStop;
    private readonly HwndSource _source;

    public GlobalHotkeyService(IntPtr hwnd, Action onStart, Action onStop)
    {
        _hwnd = hwnd;
        _onStart = onStart;
        _onStop = onStop;
        // The handle must already have a WPF HwndSource when the service is built; otherwise
        // construction throws and no hook is added.
        _source = HwndSource.FromHwnd(hwnd) ?? throw new InvalidOperationException("The window has no HwndSource.");
        _source.AddHook(WndProc);
    }

    public void Apply(HotkeySettings settings)
    {
        // Unregistering first means a combo that now fails to parse or register leaves no hotkey
        // from the previous Apply behind.
        Unregister();
        Register(StartId, settings.StartHotkey);
        Register(StopId, settings.StopHotkey);
    }

    /// <summary>A combo that is invalid, or taken by another program, is left unregistered.</summary>
    private void Register(int id, string text)
    {
        var combo = HotkeyCombo.Parse(text);
        // Returns without registering when Parse gives null, when the combo is not valid (a lone
        // key such as "P" is not), or when the key has no virtual-key code.
        if (combo is not { IsValid: true } || HotkeyInterop.ToVirtualKey(combo.Key) is not { } vk) return;
        RegisterHotKey(_hwnd, id, HotkeyInterop.ToModifiers(combo) | MOD_NOREPEAT, vk);
    }

    private void Unregister()
    {
        // For an id that is not registered, UnregisterHotKey just returns false, which is ignored,
        // so Apply can call this before anything is registered.
        UnregisterHotKey(_hwnd, StartId);
        UnregisterHotKey(_hwnd, StopId);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_HOTKEY)
        {
            // Other hotkey ids fall through with handled left false, so later hooks still see the
            // message.
            switch (wParam.ToInt32())
            {
                case StartId: _onStart(); handled = true; break;
                case StopId: _onStop(); handled = true; break;
            }
        }
        return IntPtr.Zero;
    }

    public void Dispose()
    {
        Unregister();
        _source.RemoveHook(WndProc);
    }
}

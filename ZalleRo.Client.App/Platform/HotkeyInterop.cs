using System.Windows.Input;
using ZalleRo.Client.Core.Input;

namespace ZalleRo.Client.App.Platform;

/// <summary>
/// Maps between WPF key presses, <see cref="HotkeyCombo"/> and the Win32 values RegisterHotKey
/// takes. A combo's key is the name of a WPF <see cref="Key"/>, upper-cased ("P", "F5", "D1").
/// </summary>
public static class HotkeyInterop
{
    private const uint MOD_ALT = 0x0001;
    private const uint MOD_CONTROL = 0x0002;
    private const uint MOD_SHIFT = 0x0004;
    private const uint MOD_WIN = 0x0008;

    /// <summary>The combo for a key press; null for a lone modifier key.</summary>
    public static HotkeyCombo? FromKeyPress(Key key, ModifierKeys modifiers)
    {
        if (key is Key.None or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
            or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
            return null;

        return new HotkeyCombo
        {
            Ctrl = modifiers.HasFlag(ModifierKeys.Control),
            Alt = modifiers.HasFlag(ModifierKeys.Alt),
            Shift = modifiers.HasFlag(ModifierKeys.Shift),
            Win = modifiers.HasFlag(ModifierKeys.Windows),
            Key = key.ToString().ToUpperInvariant(),
        };
    }

    public static uint ToModifiers(HotkeyCombo combo)
        => (combo.Alt ? MOD_ALT : 0) | (combo.Ctrl ? MOD_CONTROL : 0) | (combo.Shift ? MOD_SHIFT : 0) | (combo.Win ? MOD_WIN : 0);

    /// <summary>The virtual-key code for a combo's key name; null when it names no key.</summary>
    public static uint? ToVirtualKey(string keyName)
    {
        // Enum.TryParse would also take a bare number as a Key value.
        if (int.TryParse(keyName, out _) || !Enum.TryParse<Key>(keyName, ignoreCase: true, out var key) || key == Key.None)
            return null;
        return (uint)KeyInterop.VirtualKeyFromKey(key);
    }
}

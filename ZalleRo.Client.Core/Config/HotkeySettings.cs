using ZalleRo.Client.Core.Input;

namespace ZalleRo.Client.Core.Config;

/// <summary>
/// The app's two global hotkey combos (Alt+S = start, Alt+X = stop).
/// The strings are the canonical form <see cref="HotkeyCombo"/> parses/serializes
/// ("Alt+S"), so an invalid value falls back to the defaults.
/// </summary>
public sealed record HotkeySettings
{
    public string StartHotkey { get; init; } = "Alt+S";
    public string StopHotkey { get; init; } = "Alt+X";

    public static HotkeySettings Default => new();
}

/// <summary>Normalizes <see cref="HotkeySettings"/> to valid canonical combos.</summary>
public static class HotkeySettingsClamp
{
    /// <summary>
    /// Each combo is normalized on its own, so one invalid value falls back without resetting the
    /// other.
    /// </summary>
    public static HotkeySettings Apply(HotkeySettings s) => new()
    {
        StartHotkey = Normalize(s.StartHotkey, HotkeySettings.Default.StartHotkey),
        StopHotkey = Normalize(s.StopHotkey, HotkeySettings.Default.StopHotkey),
    };

    private static string Normalize(string value, string fallback)
    {
        var combo = HotkeyCombo.Parse(value);
        // Valid input is rewritten in canonical form; anything that fails to parse or is invalid
        // becomes the default.
        return combo is { IsValid: true } ? combo.Format() : fallback;
    }
}

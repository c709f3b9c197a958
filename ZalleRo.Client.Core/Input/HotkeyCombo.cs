namespace ZalleRo.Client.Core.Input;

/// <summary>
/// A parsed hotkey combo like "Ctrl+Shift+P". GlobalHotkeyService wraps this
/// for the Win32 RegisterHotKey call; this record is the cross-platform / test-friendly
/// representation. IsValid mirrors the old code's "registration silently fails if
/// modifiers are missing" check — RegisterHotKey rejects combos with no modifier.
/// </summary>
public sealed record HotkeyCombo
{
    public bool Ctrl { get; init; }
    public bool Alt { get; init; }
    public bool Shift { get; init; }
    public bool Win { get; init; }
    public string Key { get; init; } = "";

    public bool HasModifier => Ctrl || Alt || Shift || Win;

    public bool IsValid => !string.IsNullOrEmpty(Key) && HasModifier;

    /// <summary>
    /// Returns null for blank text, for no key, or for more than one non-modifier token. Modifier
    /// names ignore case and may repeat. Empty segments are skipped, so a literal '+' key cannot be
    /// given.
    /// </summary>
    public static HotkeyCombo? Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        bool ctrl = false, alt = false, shift = false, win = false;
        string? key = null;
        bool multipleKeys = false;

        foreach (var raw in text.Split('+'))
        {
            var token = raw.Trim();
            if (token.Length == 0) continue;

            switch (token.ToLowerInvariant())
            {
                case "ctrl" or "control":  ctrl = true; break;
                case "alt":                alt = true; break;
                case "shift":              shift = true; break;
                case "win" or "windows" or "meta": win = true; break;
                default:
                    // Parsing carries on past a second key, and this flag makes the result null.
                    if (key != null) multipleKeys = true;
                    key = Normalize(token);
                    break;
            }
        }

        // A bare key like "P" still parses; IsValid is what rejects it for having no modifier.
        if (key == null || multipleKeys) return null;
        return new HotkeyCombo { Ctrl = ctrl, Alt = alt, Shift = shift, Win = win, Key = key };
    }

    /// <summary>
    /// Modifiers always come out in the same order, so "shift+ctrl+p" formats as "Ctrl+Shift+P".
    /// </summary>
    public string Format()
    {
        var sb = new System.Text.StringBuilder();
        if (Ctrl)  sb.Append("Ctrl+");
        if (Alt)   sb.Append("Alt+");
        if (Shift) sb.Append("Shift+");
        if (Win)   sb.Append("Win+");
        sb.Append(Key);
        return sb.ToString();
    }

    public override string ToString() => Format();

    // The old config's hotkey.key may be "P" or "p"; the key token is upper-cased
    // so both spellings compare equal.
    private static string Normalize(string token) => token.ToUpperInvariant();
}

/*
 * Tests HotkeyCombo parsing and formatting, and the hotkey and audio clamps that replace values
 * that are out of range or not valid.
 */
using ZalleRo.Client.Core.Config;
using ZalleRo.Client.Core.Input;

namespace ZalleRo.Tests;

public class HotkeyAndAudioSettingsTests
{
    [Theory]
    [InlineData("shift+ctrl+p", "Ctrl+Shift+P", true)]
    [InlineData("Control + Alt + f5", "Ctrl+Alt+F5", true)]
    [InlineData("meta+alt+Win+x", "Alt+Win+X", true)]
    [InlineData("Alt++S", "Alt+S", true)]
    [InlineData("P", "P", false)]
    public void CombosParseToTheirCanonicalForm(string text, string formatted, bool valid)
    {
        var combo = HotkeyCombo.Parse(text);
        Assert.NotNull(combo);
        Assert.Equal((formatted, valid), (combo.Format(), combo.IsValid));
    }

    [Theory]
    [InlineData("")]
    [InlineData("  ")]
    [InlineData("Ctrl+Shift")]
    [InlineData("Ctrl+A+B")]
    public void CombosWithoutExactlyOneKeyDoNotParse(string text) => Assert.Null(HotkeyCombo.Parse(text));

    [Fact]
    public void HotkeyClampFallsBackPerCombo()
    {
        // Each combo is clamped on its own: "ctrl+q" takes its canonical form, while "X" is not
        // valid and becomes Alt+X.
        var clamped = HotkeySettingsClamp.Apply(new HotkeySettings { StartHotkey = "ctrl+q", StopHotkey = "X" });
        Assert.Equal(("Ctrl+Q", "Alt+X"), (clamped.StartHotkey, clamped.StopHotkey));
        var both = HotkeySettingsClamp.Apply(new HotkeySettings { StartHotkey = "", StopHotkey = "Shift+Alt+Z" });
        // An empty start combo becomes Alt+S, and the valid stop combo is only reordered.
        Assert.Equal(("Alt+S", "Alt+Shift+Z"), (both.StartHotkey, both.StopHotkey));
    }

    [Fact]
    public void AudioClampBoundsEveryValueAndKeepsTenBars()
    {
        var s = AudioSettingsClamp.Apply(new AudioSettings
        {
            MasterVolume = -1, BinauralVolume = 2, CustomVolume = 0.3, BaseHz = 10, RotationRateHz = 3, OutputDevice = -7,
            BarLevels = [0.5, 7, -2, 0.1, 0, 0, 0, 0, 0, 0, 0.9, 0.9],
        });
        // The values become MasterVolume 0, BinauralVolume 1, CustomVolume 0.3 kept, BaseHz raised
        // to 40, RotationRateHz lowered to 0.5, and OutputDevice -7 becomes -1.
        Assert.Equal((0.0, 1.0, 0.3, 40.0, 0.5, -1), (s.MasterVolume, s.BinauralVolume, s.CustomVolume, s.BaseHz, s.RotationRateHz, s.OutputDevice));
        // Each bar is clamped into 0..1, and only the first ten bars are kept.
        Assert.Equal(new[] { 0.5, 1, 0, 0.1, 0, 0, 0, 0, 0, 0 }, s.BarLevels);

        // Null bars become ten zeros.
        Assert.Equal(new double[10], AudioSettingsClamp.Apply(AudioSettings.Default with { BarLevels = null! }).BarLevels);
        // A BaseHz of 900 drops to 500, and device 2 is kept, since only negative values are
        // replaced here.
        Assert.Equal((500.0, 2), (AudioSettingsClamp.Apply(AudioSettings.Default with { BaseHz = 900, OutputDevice = 2 }) is var t ? (t.BaseHz, t.OutputDevice) : default));
    }
}

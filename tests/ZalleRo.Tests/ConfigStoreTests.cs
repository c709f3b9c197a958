/*
 * Tests the JSON settings stores for popups, audio and hotkeys, along with the server endpoint
 * lookup and the diagnostic log file. The stores must create missing folders on save and give
 * defaults for a missing or unparsable file. Audio and hotkey values must pass through their
 * clamps when loaded. The endpoint lookup takes an environment-reading function, so no real
 * variable is needed.
 */
using ZalleRo.Client.Core.Config;

namespace ZalleRo.Tests;

public class ConfigStoreTests
{
    [Fact]
    public void StoresRoundTripIntoANewFolder()
    {
        using var dir = new TempDir();
        // The "sub" folder does not exist yet, so Save has to create it.
        var popups = new JsonSettingsStore(dir.File("sub/settings.json"));
        var saved = new PopupSettings { SizeScale = 1.5, OnScreenMs = 700, IntervalMs = 40, MaxConcurrentPopups = 7, GiftSoundVolume = 0.25, PopupMonitor = 1 };
        popups.Save(saved);
        // Record equality compares every property, so all six values must survive the round trip.
        Assert.Equal(saved, popups.Load());

        var audio = new JsonAudioSettingsStore(dir.File("sub/audio.json"));
        audio.Save(AudioSettings.Default with { BaseHz = 321, BarLevels = [0, 0.5, 1, 0, 0, 0, 0, 0, 0, 0.75], SelectedFileName = "x.mp3" });
        var loadedAudio = audio.Load();
        // The bar levels are checked separately below, because record equality would compare the
        // arrays by reference.
        Assert.Equal((321.0, "x.mp3"), (loadedAudio.BaseHz, loadedAudio.SelectedFileName));
        Assert.Equal(new[] { 0, 0.5, 1, 0, 0, 0, 0, 0, 0, 0.75 }, loadedAudio.BarLevels);

        var hotkeys = new JsonHotkeySettingsStore(dir.File("sub/hotkeys.json"));
        hotkeys.Save(new HotkeySettings { StartHotkey = "Ctrl+Shift+P", StopHotkey = "Alt+Q" });
        Assert.Equal(new HotkeySettings { StartHotkey = "Ctrl+Shift+P", StopHotkey = "Alt+Q" }, hotkeys.Load());
    }

    [Fact]
    public void MissingOrUnreadableFilesGiveDefaults()
    {
        using var dir = new TempDir();
        File.WriteAllText(dir.File("broken.json"), "{ not json");

        Assert.Equal(PopupSettings.Default, new JsonSettingsStore(dir.File("none.json")).Load());
        // A file that cannot be parsed gives the defaults instead of throwing, for the popup store
        // and for the hotkey store alike.
        Assert.Equal(PopupSettings.Default, new JsonSettingsStore(dir.File("broken.json")).Load());
        Assert.Equal(HotkeySettings.Default, new JsonHotkeySettingsStore(dir.File("broken.json")).Load());
        var audio = new JsonAudioSettingsStore(dir.File("none.json")).Load();
        // The audio defaults have a MasterVolume of 0.7 and ten bar levels.
        Assert.Equal((0.7, 10), (audio.MasterVolume, audio.BarLevels.Length));
    }

    [Fact]
    public void AudioAndHotkeyStoresClampWhatTheyLoad()
    {
        using var dir = new TempDir();
        File.WriteAllText(dir.File("audio.json"), """{ "MasterVolume": 3, "BaseHz": 9000, "BarLevels": [2, -1] }""");
        File.WriteAllText(dir.File("hotkeys.json"), """{ "StartHotkey": "shift+ctrl+p", "StopHotkey": "Q" }""");

        var audio = new JsonAudioSettingsStore(dir.File("audio.json")).Load();
        // A volume of 3 drops to 1.0, and a BaseHz of 9000 drops to 500.
        Assert.Equal((1.0, 500.0), (audio.MasterVolume, audio.BaseHz));
        // The two stored bars are clamped into 0..1, so 2 becomes 1 and -1 becomes 0, and zeros
        // pad the list out to ten.
        Assert.Equal(new double[] { 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, audio.BarLevels);

        var hotkeys = new JsonHotkeySettingsStore(dir.File("hotkeys.json")).Load();
        // The start combo takes its canonical form. "Q" has no modifier, so it is not valid and is
        // replaced by the default stop combo.
        Assert.Equal(("Ctrl+Shift+P", "Alt+X"), (hotkeys.StartHotkey, hotkeys.StopHotkey));
    }

    [Fact]
    public void ServerEndpointReadsTheVariableElseTheDefault()
    {
        // The value read is trimmed before use.
        Assert.Equal("http://127.0.0.1:5055/hub", ServerEndpoint.Resolve(_ => " http://127.0.0.1:5055/hub "));
        // A blank or null variable falls back to DefaultUrl.
        Assert.Equal(ServerEndpoint.DefaultUrl, ServerEndpoint.Resolve(_ => "  "));
        Assert.Equal(ServerEndpoint.DefaultUrl, ServerEndpoint.Resolve(_ => null));
    }

    [Fact]
    public void DiagnosticLogIsEmptiedAtLaunchAndGetsOneLinePerWrite()
    {
        using var dir = new TempDir();
        var path = dir.File("logs/diagnostic.log");
        // The logs folder does not exist beforehand; after Reset and two writes the file holds
        // exactly those two lines.
        DiagnosticLog.Reset(path);
        DiagnosticLog.Write("LOOP-START: x", path);
        DiagnosticLog.Write("LOOP-OK: y", path);
        Assert.Equal(new[] { "LOOP-START: x", "LOOP-OK: y" }, File.ReadAllLines(path));

        DiagnosticLog.Reset(path);
        // Reset leaves an empty file in place instead of deleting it, so reading it does not
        // throw.
        Assert.Equal("", File.ReadAllText(path));
    }
}

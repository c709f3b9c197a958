namespace ZalleRo.Client.Core.Config;

/// <summary>Hotkeys in a JSON file, normalized on load; the defaults when it is missing or unreadable.</summary>
public sealed class JsonHotkeySettingsStore(string path) : IHotkeySettingsStore
{
    public HotkeySettings Load() => HotkeySettingsClamp.Apply(JsonFile.Read<HotkeySettings>(path) ?? HotkeySettings.Default);

    public void Save(HotkeySettings settings) => JsonFile.Write(path, settings);
}

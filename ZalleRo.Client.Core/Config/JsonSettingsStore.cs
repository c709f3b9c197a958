namespace ZalleRo.Client.Core.Config;

/// <summary>Popup settings in a JSON file; the defaults when it is missing or unreadable.</summary>
public sealed class JsonSettingsStore(string path) : ISettingsStore
{
    public PopupSettings Load() => JsonFile.Read<PopupSettings>(path) ?? PopupSettings.Default;

    public void Save(PopupSettings settings) => JsonFile.Write(path, settings);
}

namespace ZalleRo.Client.Core.Config;

/// <summary>Audio settings in a JSON file, clamped on load; the defaults when it is missing or unreadable.</summary>
public sealed class JsonAudioSettingsStore(string path) : IAudioSettingsStore
{
    public AudioSettings Load() => AudioSettingsClamp.Apply(JsonFile.Read<AudioSettings>(path) ?? AudioSettings.Default);

    public void Save(AudioSettings settings) => JsonFile.Write(path, settings);
}

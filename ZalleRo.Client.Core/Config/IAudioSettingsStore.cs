/*
 * Loads and saves an AudioSettings value.
 */
namespace ZalleRo.Client.Core.Config;

public interface IAudioSettingsStore
{
    AudioSettings Load();

    void Save(AudioSettings settings);
}

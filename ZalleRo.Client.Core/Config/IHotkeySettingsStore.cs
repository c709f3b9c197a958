/*
 * Loads and saves a HotkeySettings value.
 */
namespace ZalleRo.Client.Core.Config;

public interface IHotkeySettingsStore
{
    HotkeySettings Load();

    void Save(HotkeySettings settings);
}

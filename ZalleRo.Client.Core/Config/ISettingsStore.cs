/*
 * Loads and saves a PopupSettings value.
 */
namespace ZalleRo.Client.Core.Config;

public interface ISettingsStore
{
    PopupSettings Load();

    void Save(PopupSettings settings);
}

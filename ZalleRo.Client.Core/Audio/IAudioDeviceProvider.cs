/*
 * Lists the names of available audio output devices.
 */
namespace ZalleRo.Client.Core.Audio;

public interface IAudioDeviceProvider
{
    IReadOnlyList<string> GetOutputDevices();
}

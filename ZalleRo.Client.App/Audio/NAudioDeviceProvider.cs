using System.Collections.Generic;
using NAudio.Wave;
using ZalleRo.Client.Core.Audio;

namespace ZalleRo.Client.App.Audio;

/// <summary>Output devices per NAudio's WaveOut enumeration (winmm), the same list
/// AudioEngine routes to by DeviceNumber (-1 = system default).</summary>
public sealed class NAudioDeviceProvider : IAudioDeviceProvider
{
    public IReadOnlyList<string> GetOutputDevices()
    {
        var names = new List<string>();
        try
        {
            // Index i is the DeviceNumber. A failed name gets a placeholder so indices stay
            // aligned; an enumeration failure returns whatever was collected.
            for (int i = 0; i < WaveOut.DeviceCount; i++)
            {
                try { names.Add(WaveOut.GetCapabilities(i).ProductName); }
                catch { names.Add($"Output {i + 1}"); }
            }
        }
        catch { }
        return names;
    }
}

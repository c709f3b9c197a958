using System.Collections.Generic;

namespace ZalleRo.Client.App.Audio;

/// <summary>Operations the UI needs from the audio engine — a seam so the UI doesn't depend
/// on NAudio being reachable.</summary>
public interface IAudioController
{
    bool IsPlaying { get; }

    double MasterVolume { get; set; }
    bool BinauralEnabled { set; }
    double BinauralVolume { set; }
    bool CustomEnabled { set; }
    double CustomVolume { set; }
    double RotationRateHz { set; }
    /// <summary>
    /// The index into IAudioDeviceProvider's list, or -1 for the system default.
    /// </summary>
    int OutputDevice { set; }

    void Play();
    void Pause();
    /// <summary>
    /// The fade is on the master bus only; the layer settings are kept.
    /// </summary>
    void FadeOutAndStop(int fadeMs = 2000);
    void SetBars(double baseHz, IReadOnlyList<double> levels);
    void SelectFile(string? fullPath);
}

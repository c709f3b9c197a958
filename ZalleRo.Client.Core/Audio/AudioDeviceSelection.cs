namespace ZalleRo.Client.Core.Audio;

public static class AudioDeviceSelection
{
    /// <summary>The selection when it names one of the devices, else -1 (the system default).</summary>
    public static int Resolve(int deviceCount, int selection)
        => selection >= 0 && selection < deviceCount ? selection : -1;
}

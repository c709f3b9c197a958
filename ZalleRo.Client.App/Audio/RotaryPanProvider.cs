using NAudio.Wave;
using ZalleRo.Client.Core.Audio;

namespace ZalleRo.Client.App.Audio;

/// <summary>
/// Rotation layer: wraps a source and sweeps its equal-power pan left↔right at RateHz.
/// Sits downstream of the custom layer in the master mix, so it rotates the loop only
/// — the binaural layer is untouched. 0 Hz = passthrough.
/// </summary>
public sealed class RotaryPanProvider : ISampleProvider
{
    private readonly ISampleProvider _source;
    private double _phase;

    public RotaryPanProvider(ISampleProvider source) => _source = source;

    /// <summary>Full left→right→left cycles per second. Takes effect on the next Read().</summary>
    public double RateHz { get; set; }

    public WaveFormat WaveFormat => _source.WaveFormat;

    public int Read(float[] buffer, int offset, int count)
    {
        int read = _source.Read(buffer, offset, count);
        double rate = RateHz;
        // Mono or zero-rate input passes through untouched.
        if (rate <= 0 || WaveFormat.Channels != 2) return read;
        int sr = WaveFormat.SampleRate;
        for (int i = 0; i + 1 < read; i += 2)
        {
            var (l, r) = RotaryPan.GainsAtPhase(_phase);
            // Scales the source's freshly filled output, so gains never compound across reads.
            buffer[offset + i] = (float)(buffer[offset + i] * l);
            buffer[offset + i + 1] = (float)(buffer[offset + i + 1] * r);
            // Phase advances per frame and persists across reads, so the sweep continues
            // seamlessly between buffers and a rate change picks up from the current phase.
            _phase = RotaryPan.Advance(_phase, rate, frames: 1, sr);
        }
        return read;
    }
}

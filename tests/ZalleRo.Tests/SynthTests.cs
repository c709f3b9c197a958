/*
 * Checks BinauralSynth's interleaved stereo output by measuring per-channel frequency from zero
 * crossings. It also checks that levels ramp in and that sample values stay within -1 to 1.
 * RotaryPan's equal-power gains and its phase wrapping are checked by direct calls.
 */
using ZalleRo.Client.Core.Audio;

namespace ZalleRo.Tests;

public class SynthTests
{
    private const int Rate = 44100;

    /// <summary>Frequency of one interleaved channel from its upward zero crossings.</summary>
    private static double Frequency(float[] buffer, int channel, int from)
    {
        var crossings = new List<int>();
        // Samples alternate left, right, so a step of 2 stays on one channel and i / 2 is the
        // frame index.
        for (int i = from + channel + 2; i < buffer.Length; i += 2)
            if (buffer[i - 2] < 0 && buffer[i] >= 0) crossings.Add(i / 2);
        // Gives whole cycles per frame span. For example, 201 crossings spread over 44,100 frames
        // gives 200 cycles × 44100 / 44100 = 200 Hz.
        return (crossings.Count - 1) * (double)Rate / (crossings[^1] - crossings[0]);
    }

    [Fact]
    public void LeftPlaysTheBaseAndRightTheBasePlusTheBandOffset()
    {
        var synth = new BinauralSynth(Rate) { BaseHz = 200 };
        var levels = new double[10];
        levels[6] = 1; // +12 Hz
        synth.SetLevels(levels);
        // 2 × Rate samples is Rate frames, one second of stereo.
        var buffer = new float[2 * Rate];
        synth.Fill(buffer, 0, buffer.Length);

        // Measurement starts at sample Rate / 2 (0.25 s), past the level ramp; precision 0
        // compares whole hertz.
        Assert.Equal(200, Frequency(buffer, 0, Rate / 2), 0);
        Assert.Equal(212, Frequency(buffer, 1, Rate / 2), 0);
        Assert.All(buffer, s => Assert.InRange(s, -1f, 1f));
    }

    [Fact]
    public void LevelsRampOverRampMsAndLoudMixesStayWithinRange()
    {
        var synth = new BinauralSynth(Rate) { BaseHz = 100, RampMs = 10 };
        synth.SetLevels([1]);
        // 8,820 samples is 4,410 frames, 100 ms, which is ten times RampMs.
        var buffer = new float[2 * Rate / 10];
        synth.Fill(buffer, 0, buffer.Length);

        // 10 ms is 441 frames: a tenth of the way in, the level is still at most 0.1.
        Assert.InRange(buffer.Take(2 * 44).Max(Math.Abs), 0f, 0.1f);
        Assert.InRange(buffer.Max(), 0.99f, 1f);

        // Extra levels are ignored; ten bands at full level are normalized.
        synth.SetLevels([1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 5]);
        synth.Fill(buffer, 0, buffer.Length);
        Assert.All(buffer, s => Assert.InRange(s, -1f, 1f));
    }

    [Fact]
    public void RotaryPanSweepsWithEqualPowerAndWrapsItsPhase()
    {
        var (l0, r0) = RotaryPan.GainsAtPhase(0);
        Assert.Equal(l0, r0, 9);
        Assert.Equal(1, l0 * l0 + r0 * r0, 9);
        // At phase 0.25 the sound is fully right; the left gain is rounded because it is only near
        // zero.
        Assert.Equal((0.0, 1.0), RotaryPan.GainsAtPhase(0.25) is var right ? (Math.Round(right.LeftGain, 9), right.RightGain) : default);
        Assert.Equal(1, RotaryPan.GainsAtPhase(0.75).LeftGain, 9);

        // 0.75 + 0.5 × Rate / Rate = 1.25, which wraps to 0.25.
        Assert.Equal(0.25, RotaryPan.Advance(0.75, 0.5, Rate, Rate), 9);
        Assert.Equal(0.3, RotaryPan.Advance(0.3, 0, Rate, Rate));
        Assert.Equal(0.3, RotaryPan.Advance(0.3, 1, Rate, 0));
    }
}

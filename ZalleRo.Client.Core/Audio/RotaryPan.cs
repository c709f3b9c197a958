/*
 * Computes constant-power stereo pan gains from a cyclic phase and advances that phase.
 */
namespace ZalleRo.Client.Core.Audio;

public static class RotaryPan
{
    public static (double LeftGain, double RightGain) GainsAtPhase(double phase)
    {
        // Phase is in cycles: angle spans 0 to π/2, so phase 0 gives both gains ≈0.707 and 0.25
        // gives right only.
        double angle = (Math.Sin(phase * 2.0 * Math.PI) + 1.0) * (Math.PI / 4.0);
        return (Math.Cos(angle), Math.Sin(angle));
    }

    public static double Advance(double phase, double rateHz, int frames, int sampleRate)
    {
        if (rateHz <= 0.0 || sampleRate <= 0)
        {
            return phase;
        }

        double next = phase + rateHz * frames / sampleRate;
        // Wraps into [0, 1): 0.9 plus 0.5 Hz over 8820 frames at 44100 Hz reaches 1.0, giving 0.0.
        return next - Math.Floor(next);
    }
}

using System.Collections.Generic;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using ZalleRo.Client.Core.Audio;

namespace ZalleRo.Client.App.Audio;

/// <summary>
/// Background audio. Mixes two layers into one master bus: a binaural beat set by the
/// base tone and band levels, and a user-chosen audio file looping under it. Each layer has
/// its own volume.
///
/// Audio is strictly a nice-to-have: every call into NAudio is guarded — if there's no
/// output device, the app keeps running silently rather than throwing.
/// </summary>
public sealed class AudioEngine : IDisposable, IAudioController
{
    /// <summary>
    /// 44100 must match MixFormat and the other inputs' formats, because MixingSampleProvider rejects
    /// inputs whose format differs.
    /// </summary>
    private readonly BinauralSynth _synth = new(44100);
    private readonly CustomLoopProvider _custom = new();
    private readonly GainSampleProvider _binauralGain;
    private readonly GainSampleProvider _customGain;
    private readonly GainSampleProvider _masterGain;
    private readonly RotaryPanProvider _rotary;   // rotates the custom audio only
    private WaveOutEvent? _out;
    private Timer? _fadeTimer;
    private bool _customEnabled;

    public bool IsPlaying { get; private set; }

    private double _masterVolume = 0.7;
    private bool _binauralEnabled = true;
    private double _binauralVolume = 0.6;
    private double _customVolume = 0.5;

    public AudioEngine()
    {
        _binauralGain = new GainSampleProvider(new BinauralSampleProvider(_synth));
        _customGain = new GainSampleProvider(_custom);
        // Rotation is wired to the custom audio only — the binaural layer stays dead level.
        _rotary = new RotaryPanProvider(_customGain);

        // ReadFully makes the mixer always return a full buffer, so the output never sees a short
        // read and stops.
        var mix = new MixingSampleProvider(MixFormat) { ReadFully = true };
        mix.AddMixerInput(_binauralGain);
        mix.AddMixerInput(_rotary);
        _masterGain = new GainSampleProvider(mix);
        // Immediate, so the layers start at their volumes instead of ramping up from 0 on the
        // first Play.
        ApplyLayerGains(immediate: true);
    }

    // --- transport ---------------------------------------------------------

    public void Play()
    {
        CancelFade();
        EnsureOutput();
        // Restores the master after a fade-out drove it to 0; the short ramp avoids a click.
        _masterGain.SetTarget(_masterVolume, rampMs: 30);
        // IsPlaying is true only when an output device could be opened.
        try { _out?.Play(); IsPlaying = _out is not null; }
        catch { IsPlaying = false; }
    }

    public void Pause()
    {
        CancelFade();
        try { _out?.Pause(); } catch { }
        IsPlaying = false;
    }

    /// <summary>Fade the master bus to silence, then pause.</summary>
    public void FadeOutAndStop(int fadeMs = 2000)
    {
        // The pause fires at fadeMs + 150 ms, leaving margin for the ramp to reach 0 first. With
        // the default, that is 2150 ms.
        _masterGain.SetTarget(0, fadeMs);
        // Replaces any pending pause from an earlier fade.
        CancelFade();
        _fadeTimer = new Timer(_ =>
        {
            try { _out?.Pause(); } catch { }
            IsPlaying = false;
        }, null, fadeMs + 150, Timeout.Infinite);
    }

    // --- IAudioController --------------------------------------------------

    public double MasterVolume
    {
        get => _masterVolume;
        set
        {
            _masterVolume = Clamp(value);
            // While paused the value is only stored; the next Play applies it.
            if (IsPlaying) _masterGain.SetTarget(_masterVolume, rampMs: 30);
        }
    }

    public bool BinauralEnabled { set { _binauralEnabled = value; ApplyLayerGains(immediate: false); } }
    public double BinauralVolume { set { _binauralVolume = Clamp(value); ApplyLayerGains(immediate: false); } }
    public bool CustomEnabled { set { _customEnabled = value; ApplyLayerGains(immediate: false); } }
    public double CustomVolume { set { _customVolume = Clamp(value); ApplyLayerGains(immediate: false); } }
    /// <summary>
    /// Negative rates are stored as 0, which means passthrough.
    /// </summary>
    public double RotationRateHz { set => _rotary.RateHz = value < 0 ? 0 : value; }

    private int _deviceNumber = -1; // -1 = system default
    public int OutputDevice
    {
        set
        {
            // The same device skips tearing down the output.
            if (_deviceNumber == value) return;
            _deviceNumber = value;
            RebuildOutput();
        }
    }

    /// <summary>Sets the binaural beat's base tone and band levels.</summary>
    public void SetBars(double baseHz, IReadOnlyList<double> levels)
    {
        _synth.BaseHz = baseHz;
        _synth.SetLevels(levels);
    }

    public void SelectFile(string? fullPath) => _custom.SetFile(fullPath);

    // --- internals ---------------------------------------------------------

    /// <summary>Eases each layer toward its target over ~30 ms — a layer targets 0 while off.</summary>
    private void ApplyLayerGains(bool immediate)
    {
        // A ramp of 0 makes SetTarget jump straight to the target.
        int ramp = immediate ? 0 : 30;
        _binauralGain.SetTarget(_binauralEnabled ? _binauralVolume : 0, ramp);
        _customGain.SetTarget(_customEnabled ? _customVolume : 0, ramp);
    }

    private void EnsureOutput()
    {
        // The output is created lazily on the first Play and kept across pauses.
        if (_out is not null) return;
        try
        {
            // DeviceNumber -1 selects the system default device.
            _out = new WaveOutEvent { DeviceNumber = _deviceNumber };
            _out.Init(_masterGain);
        }
        catch
        {
            // No output device / device unavailable — stay silent but keep the app running.
            _out = null;
        }
    }

    /// <summary>Disposes the current device and (re)starts against the selected one.</summary>
    private void RebuildOutput()
    {
        bool wasPlaying = IsPlaying;
        CancelFade();
        try { _out?.Dispose(); } catch { }
        _out = null;
        IsPlaying = false;
        // A paused engine only records the new device; the output is reopened on the next Play.
        if (wasPlaying) Play();
    }

    private void CancelFade()
    {
        _fadeTimer?.Dispose();
        _fadeTimer = null;
    }

    private static double Clamp(double v) => Math.Clamp(v, 0.0, 1.0);

    public void Dispose()
    {
        CancelFade();
        try { _out?.Dispose(); } catch { }
        _out = null;
        _custom.Dispose();
    }

    // 44.1 kHz stereo float master mix format.
    private static readonly WaveFormat MixFormat = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);

    /// <summary>Per-layer level stage. SetTarget starts a linear ramp toward the new gain over
    /// rampMs (at the stream's sample rate), so volume and enable changes never click — ~30 ms
    /// by default, 2 s for the fade-out. Read() is the mixer thread; SetTarget() the UI thread.</summary>
    private sealed class GainSampleProvider : ISampleProvider
    {
        private readonly ISampleProvider _src;
        private float _cur;
        private float _target;
        private float _step = 1f;

        public GainSampleProvider(ISampleProvider src) => _src = src;

        public WaveFormat WaveFormat => _src.WaveFormat;

        public void SetTarget(double target, double rampMs)
        {
            _target = (float)Math.Clamp(target, 0.0, 1.0);
            // For example, 30 ms at 44100 gives 1323 frames and a step of about 0.000756 per
            // frame, so a full 0→1 swing takes 30 ms. The sample count is held to at least 1.
            double samples = Math.Max(1.0, rampMs * WaveFormat.SampleRate / 1000.0);
            _step = (float)(1.0 / samples);
            if (rampMs <= 0) _cur = _target; // immediate path (startup configuration)
        }

        public int Read(float[] buffer, int offset, int count)
        {
            int read = _src.Read(buffer, offset, count);
            int channels = WaveFormat.Channels; // per-frame gain so interleaved stereo ramps together
            for (int i = 0; i < read; i += channels)
            {
                if (_cur < _target) _cur = Math.Min(_target, _cur + _step);
                else if (_cur > _target) _cur = Math.Max(_target, _cur - _step);
                for (int ch = 0; ch < channels; ch++) buffer[offset + i + ch] *= _cur;
            }
            return read;
        }
    }
}

/// <summary>Synthesizes the binaural layer on demand — ISampleProvider adapter over BinauralSynth.</summary>
public sealed class BinauralSampleProvider : ISampleProvider
{
    private readonly BinauralSynth _synth;

    public BinauralSampleProvider(BinauralSynth synth) => _synth = synth;

    public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);

    public int Read(float[] buffer, int offset, int count)
    {
        _synth.Fill(buffer, offset, count);
        // Always reports the full count, so this layer never ends.
        return count;
    }
}

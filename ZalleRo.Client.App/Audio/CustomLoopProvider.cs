using System;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace ZalleRo.Client.App.Audio;

/// <summary>
/// The user's chosen audio file, looping under the binaural beat. Never stops generating: with no file
/// selected — or if one fails to open or decode — it outputs silence, so the master mix is
/// untouched. Mono sources are doubled to stereo; the master format is 44.1 kHz float.
/// SetFile() is called from the UI thread while Read() runs on the mixer thread, so all access
/// is lock-guarded.
/// </summary>
public sealed class CustomLoopProvider : ISampleProvider, IDisposable
{
    public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);

    private readonly object _lock = new();
    private AudioFileReader? _reader;
    private ISampleProvider? _chain; // looping → mono-upconvert → resample

    /// <summary>Loads a file for looping (null/invalid = silence). Never throws.</summary>
    public void SetFile(string? fullPath)
    {
        lock (_lock)
        {
            // The old file is released before the new one opens, so a failed open leaves silence
            // rather than the previous file.
            _chain = null;
            _reader?.Dispose();
            _reader = null;
            // A null, blank or missing path leaves the layer silent.
            if (string.IsNullOrWhiteSpace(fullPath) || !File.Exists(fullPath)) return;
            try
            {
                var reader = new AudioFileReader(fullPath);
                ISampleProvider chain = new LoopingSampleProvider(reader);
                if (chain.WaveFormat.Channels == 1)
                    chain = new MonoToStereoSampleProvider(chain); // master wants stereo
                // Resampling comes last, after the stereo conversion, so it always sees stereo.
                if (chain.WaveFormat.SampleRate != WaveFormat.SampleRate)
                    chain = new WdlResamplingSampleProvider(chain, WaveFormat.SampleRate); // master is 44.1 kHz
                _reader = reader;
                _chain = chain;
            }
            catch
            {
                // Unsupported/corrupt file — run silent rather than throw into the mixer.
                _chain = null;
                _reader?.Dispose();
                _reader = null;
            }
        }
    }

    public int Read(float[] buffer, int offset, int count)
    {
        lock (_lock)
        {
            // Returning count with silence keeps this input alive in the mixer.
            if (_chain is null) { Array.Clear(buffer, offset, count); return count; }
            try
            {
                int read = _chain.Read(buffer, offset, count);
                // Zero-fills whatever the chain left unwritten, such as after an empty file.
                if (read < count) Array.Clear(buffer, offset + read, count - read);
                return count; // always fill the slot from the mixer's perspective
            }
            catch
            {
                Array.Clear(buffer, offset, count);
                return count; // a decode hiccup must not throw into the mixer
            }
        }
    }

    public void Dispose()
    {
        lock (_lock) { _chain = null; _reader?.Dispose(); _reader = null; }
    }

    /// <summary>Wraps an AudioFileReader and restarts it at end-of-file. A zero-length file must
    /// not loop (it would spin forever), so that case returns silence via the outer guard.</summary>
    private sealed class LoopingSampleProvider : ISampleProvider
    {
        private readonly AudioFileReader _reader;

        public LoopingSampleProvider(AudioFileReader reader) => _reader = reader;

        public WaveFormat WaveFormat => _reader.WaveFormat;

        public int Read(float[] buffer, int offset, int count)
        {
            int total = 0;
            // Keeps reading across end-of-file until the request is filled.
            while (total < count)
            {
                int read = _reader.Read(buffer, offset + total, count - total);
                if (read == 0)
                {
                    if (_reader.Length == 0) break; // empty file — stop, don't spin
                    _reader.Position = 0; // seek back to the start and keep filling
                    read = _reader.Read(buffer, offset + total, count - total);
                    // Still nothing after rewinding: stop here instead of spinning.
                    if (read == 0) break;
                }
                total += read;
            }
            return total;
        }
    }
}

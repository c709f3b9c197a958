/*
 * Writes binaural stereo into interleaved float buffers. The left channel is one sine at the base
 * frequency, and the right is a level-weighted mix of sines at base plus each band offset, so each
 * active band beats at its offset. SetLevels and BaseHz set targets only; Fill ramps toward them
 * per frame and keeps phases across calls, so successive buffers join smoothly.
 */
namespace ZalleRo.Client.Core.Audio;

public sealed class BinauralSynth
{
    private readonly int _sampleRate;
    private readonly int _bandCount;
    /// <summary>
    /// Requested per-band levels, indexed like BrainwaveBands.Offsets; Fill moves _curLevel toward
    /// them.
    /// </summary>
    private readonly double[] _targetLevel;
    private readonly double[] _curLevel;
    private readonly double[] _rightPhase;
    private double _leftPhase;
    private double _targetBaseHz = 200.0;
    private double _curBaseHz = 200.0;

    public double RampMs { get; set; } = 30.0;

    public BinauralSynth(int sampleRate = 44100)
    {
        _sampleRate = sampleRate;
        _bandCount = BrainwaveBands.Offsets.Count;
        _targetLevel = new double[_bandCount];
        _curLevel = new double[_bandCount];
        _rightPhase = new double[_bandCount];
    }

    /// <summary>
    /// Getter returns the target, not the frequency Fill is currently passing through.
    /// </summary>
    public double BaseHz { get => _targetBaseHz; set => _targetBaseHz = value; }

    public void SetLevels(IReadOnlyList<double> levels)
    {
        for (int f = 0; f < _bandCount; f++)
        {
            // Missing entries become 0.0; extra entries are ignored.
            _targetLevel[f] = f < levels.Count ? levels[f] : 0.0;
        }
    }

    public void Fill(float[] buffer, int offset, int count)
    {
        // Example: 30 ms at 44100 Hz gives 1323 frames, so a level moves about 0.000756 per frame.
        double rampSamples = Math.Max(1.0, RampMs * _sampleRate / 1000.0);
        double levelDelta = 1.0 / rampSamples;
        // Scaling by the gap makes a 100 Hz change also finish in about 1323 frames; the floor of
        // 1 stops tiny gaps from crawling.
        double hzDelta = Math.Max(1.0, Math.Abs(_targetBaseHz - _curBaseHz)) / rampSamples;

        // Each pass writes one left/right frame; a trailing odd sample stays unwritten.
        for (int s = offset; s + 1 < offset + count; s += 2)
        {
            if (_curBaseHz < _targetBaseHz)
            {
                _curBaseHz = Math.Min(_targetBaseHz, _curBaseHz + hzDelta);
            }
            else if (_curBaseHz > _targetBaseHz)
            {
                _curBaseHz = Math.Max(_targetBaseHz, _curBaseHz - hzDelta);
            }

            double left = 0.0, right = 0.0, weight = 0.0;
            double leftSine = Math.Sin(_leftPhase);
            for (int f = 0; f < _bandCount; f++)
            {
                if (_curLevel[f] < _targetLevel[f])
                {
                    _curLevel[f] = Math.Min(_targetLevel[f], _curLevel[f] + levelDelta);
                }
                else if (_curLevel[f] > _targetLevel[f])
                {
                    _curLevel[f] = Math.Max(_targetLevel[f], _curLevel[f] - levelDelta);
                }

                double a = _curLevel[f];
                if (a <= 0.0)
                {
                    continue;
                }

                weight += a;
                left += a * leftSine;
                right += a * Math.Sin(_rightPhase[f]);
            }

            // Divides only when total weight exceeds 1, keeping output within [-1, 1] without
            // boosting quiet mixes.
            double norm = weight > 1.0 ? weight : 1.0;
            buffer[s] = (float)(left / norm);
            buffer[s + 1] = (float)(right / norm);

            _leftPhase += 2 * Math.PI * _curBaseHz / _sampleRate;
            if (_leftPhase >= 2 * Math.PI)
            {
                _leftPhase -= 2 * Math.PI;
            }

            for (int f = 0; f < _bandCount; f++)
            {
                _rightPhase[f] += 2 * Math.PI * (_curBaseHz + BrainwaveBands.Offsets[f]) / _sampleRate;
                if (_rightPhase[f] >= 2 * Math.PI)
                {
                    _rightPhase[f] -= 2 * Math.PI;
                }
            }
        }
    }
}

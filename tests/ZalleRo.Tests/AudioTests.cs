/*
 * Tests the auto-play state machine that follows popups, the fallback for the output device index,
 * and the scan for audio files.
 */
using ZalleRo.Client.Core.Audio;

namespace ZalleRo.Tests;

public class AudioTests
{
    [Fact]
    public void AutoPlayStartsWithPopupsLingersFadesAndStops()
    {
        // With a linger of 4000 and a fade of 2000, popups that go away at 1000 begin the fade at
        // 1000 + 4000 = 5000 and stop at 5000 + 2000 = 7000, as the asserts below trace.
        var auto = new AutoPlayController(lingerMs: 4000, fadeMs: 2000);
        // Start is reported only when popups appear; the repeat at 200 gives None.
        Assert.Equal(AutoPlayAction.None, auto.Update(false, 0));
        Assert.Equal(AutoPlayAction.Start, auto.Update(true, 100));
        Assert.Equal(AutoPlayAction.None, auto.Update(true, 200));

        Assert.Equal(AutoPlayAction.None, auto.Update(false, 1000));
        Assert.Equal(AutoPlayAction.None, auto.Update(false, 4999));
        Assert.Equal(AutoPlayAction.BeginFade, auto.Update(false, 5000));
        Assert.Equal(AutoPlayAction.None, auto.Update(false, 6999));
        Assert.Equal(AutoPlayAction.Stop, auto.Update(false, 7000));
        // Once stopped, later idle updates report nothing more.
        Assert.Equal(AutoPlayAction.None, auto.Update(false, 99_000));
    }

    [Fact]
    public void PopupsBackDuringLingerKeepPlayingDuringFadeStartAgainAndResetForgets()
    {
        var auto = new AutoPlayController(4000, 2000);
        auto.Update(true, 0);
        auto.Update(false, 1000);
        // Popups that come back during the linger give None, because playback never stopped.
        Assert.Equal(AutoPlayAction.None, auto.Update(true, 4000));
        // The linger counts again from the next time the popups are gone.
        Assert.Equal(AutoPlayAction.None, auto.Update(false, 6000));
        // The popups went away again at 6000, so the fade begins at 6000 + 4000 = 10000.
        Assert.Equal(AutoPlayAction.BeginFade, auto.Update(false, 10_000));
        // Popups that come back during the fade report Start again.
        Assert.Equal(AutoPlayAction.Start, auto.Update(true, 11_000));

        auto.Reset();
        // After Reset the controller starts over: being idle gives None and the next popups give
        // Start.
        Assert.Equal(AutoPlayAction.None, auto.Update(false, 20_000));
        Assert.Equal(AutoPlayAction.Start, auto.Update(true, 20_001));
    }

    [Fact]
    public void DeviceSelectionFallsBackToTheSystemDefault()
    {
        // An index below the first argument is kept. An index equal to it, any index when the
        // first argument is 0, and -1 all give -1.
        Assert.Equal(1, AudioDeviceSelection.Resolve(2, 1));
        Assert.Equal(-1, AudioDeviceSelection.Resolve(2, 2));
        Assert.Equal(-1, AudioDeviceSelection.Resolve(0, 0));
        Assert.Equal(-1, AudioDeviceSelection.Resolve(2, -1));
    }

    [Fact]
    public void AudioFilesScanListsSortedMp3AndWavNames()
    {
        using var dir = new TempDir();
        foreach (var name in new[] { "b.WAV", "a.mp3", "README.txt", "c.ogg" })
            File.WriteAllText(dir.File(name), "");

        // Only .mp3 and .wav files are listed, matched regardless of case and sorted by bare file
        // name; .txt and .ogg are dropped.
        Assert.Equal(new[] { "a.mp3", "b.WAV" }, AudioFiles.Scan(dir.Path));
        // A missing folder and a blank path both give an empty list instead of throwing.
        Assert.Empty(AudioFiles.Scan(dir.File("missing")));
        Assert.Empty(AudioFiles.Scan(" "));
    }
}

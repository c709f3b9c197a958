using System;
using System.IO;
using System.Windows.Media;   // MediaPlayer lives in PresentationCore.

namespace ZalleRo.Client.App.Audio;

/// <summary>
/// Plays the gift clicker sound through WPF's MediaPlayer. Re-triggerable: every Play
/// restarts from 0 at the chosen volume.
/// </summary>
public sealed class GiftSoundPlayer
{
    private readonly MediaPlayer _player = new();
    private readonly bool _ready;

    /// <summary>
    /// A missing asset or a failed open leaves _ready false, and Play then does nothing.
    /// </summary>
    public GiftSoundPlayer()
    {
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", "sounds", "clicker.mp3");
            if (File.Exists(path))
            {
                _player.Open(new Uri(path, UriKind.Absolute));
                _ready = true;
            }
        }
        catch { _ready = false; } // silent sounds-off mode
    }

    /// <summary>Play the clicker at a 0..1 volume. Call on the dispatcher thread.</summary>
    public void Play(double volume)
    {
        if (!_ready) return;
        try
        {
            _player.Volume = Math.Clamp(volume, 0, 1);
            // Rewinding lets a new click restart even while the previous one is still playing.
            _player.Position = TimeSpan.Zero;
            _player.Play();
        }
        catch { }
    }
}

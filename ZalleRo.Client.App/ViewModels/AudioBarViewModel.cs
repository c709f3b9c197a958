using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalleRo.Client.App.ViewModels;

/// <summary>One bar of the level display — label + current level.</summary>
public sealed partial class AudioBarViewModel : ObservableObject
{
    public int Offset { get; }
    /// <summary>
    /// For example, offset 3 shows as "+3".
    /// </summary>
    public string Label => Offset == 0 ? "Base" : $"+{Offset}";

    [ObservableProperty] private double _level;

    public AudioBarViewModel(int offset, double level)
    {
        Offset = offset;
        // Set through the field, so construction raises no change notification.
        _level = level;
    }
}

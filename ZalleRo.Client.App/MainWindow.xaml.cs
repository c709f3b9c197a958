using System.Windows;
using System.Windows.Media.Animation;
using ZalleRo.Client.App.Theming;
using ZalleRo.Client.App.ViewModels;

namespace ZalleRo.Client.App;

public partial class MainWindow : ChromeWindow
{
    public MainWindow()
    {
        InitializeComponent();
        // Handlers attach when a view model is assigned, since DataContext is set after
        // construction.
        DataContextChanged += (_, e) =>
        {
            if (e.NewValue is MainViewModel vm)
            {
                vm.GoalFloat += ShowFloat;
                vm.LogAppended += ScrollLogToEnd;
            }
        };
    }

    /// <summary>
    /// Keeps the Log panel pinned to its newest entry as lines arrive: the last item is
    /// brought into view explicitly after each append.
    /// </summary>
    private void ScrollLogToEnd()
    {
        // An empty list has no last item to scroll to.
        if (LogList.Items.Count > 0)
            LogList.ScrollIntoView(LogList.Items[LogList.Items.Count - 1]);
    }

    /// <summary>
    /// Shows a goal message that floats up while it fades in and out.
    /// </summary>
    private void ShowFloat(string text)
    {
        FloatText.Text = text;
        var fade = new DoubleAnimationUsingKeyFrames();
        // Opacity rises from 0 to 1 in 150 ms, then falls to 0 at 1200 ms, matching the rise so
        // the text vanishes as it stops moving.
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(150))));
        fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1200))));
        var rise = new DoubleAnimation(0, -28, TimeSpan.FromMilliseconds(1200));
        // BeginAnimation replaces any running animation, so a new goal restarts the effect.
        FloatText.BeginAnimation(OpacityProperty, fade);
        FloatShift.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, rise);
    }
}

/*
 * Audio mini-window whose file and device dropdowns ask the shared view model to re-query their
 * lists each time they open.
 */
using System.Windows.Controls;
using ZalleRo.Client.App.Theming;
using ZalleRo.Client.App.ViewModels;

namespace ZalleRo.Client.App.Windows;

public partial class AudioWindow : ChromeWindow
{
    public AudioWindow()
    {
        InitializeComponent();

        // each dropdown click refreshes its list
        FileCombo.DropDownOpened += (_, _) =>
        {
            // DataContext is read at open time rather than in the constructor because the opener
            // assigns it after construction.
            if (DataContext is MainViewModel vm && vm.RefreshAudioFilesCommand.CanExecute(null))
                vm.RefreshAudioFilesCommand.Execute(null);
        };
        DeviceCombo.DropDownOpened += (_, _) =>
        {
            if (DataContext is MainViewModel vm && vm.RefreshAudioDevicesCommand.CanExecute(null))
                vm.RefreshAudioDevicesCommand.Execute(null);
        };
    }
}

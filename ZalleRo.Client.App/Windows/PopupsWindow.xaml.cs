using System.Windows.Controls;
using ZalleRo.Client.App.Theming;
using ZalleRo.Client.App.ViewModels;

namespace ZalleRo.Client.App.Windows;

public partial class PopupsWindow : ChromeWindow
{
    public PopupsWindow()
    {
        InitializeComponent();

        // refresh the monitor list every time the dropdown is clicked (hot-plug)
        MonitorCombo.DropDownOpened += (_, _) =>
        {
            // The view model is read at click time because DataContext is assigned only after
            // construction.
            if (DataContext is MainViewModel vm && vm.RefreshMonitorsCommand.CanExecute(null))
                vm.RefreshMonitorsCommand.Execute(null);
        };
    }
}

/*
 * Themed chrome window whose content comes entirely from its XAML.
 */
using System.Windows.Controls;
using ZalleRo.Client.App.Theming;

namespace ZalleRo.Client.App.Windows;

public partial class ThroneWindow : ChromeWindow
{
    public ThroneWindow()
    {
        InitializeComponent();
    }
}

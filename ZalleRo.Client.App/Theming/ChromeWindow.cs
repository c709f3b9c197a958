using System.Windows;

namespace ZalleRo.Client.App.Theming;

/// <summary>
/// The base of every window in the app, so they share one chrome.
/// </summary>
public class ChromeWindow : Window
{
}

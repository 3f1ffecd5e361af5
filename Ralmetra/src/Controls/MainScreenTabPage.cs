using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The view of one main screen tab (dashboard, catalogue...): the main view shows it as the content
/// of that tab's page, and its binding context is the tab's view model.
/// </summary>
public class MainScreenTabPage : ContentView
{
}

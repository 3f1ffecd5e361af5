using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The app's scroll view; the platform handler of the same name gives it the app's scrolling
/// (no over-scroll, keyboard-aware).
/// </summary>
public class CustomScrollView : ScrollView
{
}

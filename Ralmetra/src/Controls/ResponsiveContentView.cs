using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A content view whose platform handler of the same name shows new content after the layout
/// pass in which it was set.
/// </summary>
public class ResponsiveContentView : ContentView
{
}

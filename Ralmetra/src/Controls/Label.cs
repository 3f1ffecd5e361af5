namespace Ralmetra.Controls;

/// <summary>
/// The app's label, the one its XAML names as controls:Label (platform renderers may style it).
/// </summary>
public class Label : Microsoft.Maui.Controls.Label
{
}

using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A dashboard card: a frame with rounded corners (CornerRadius) and the shadow it is given, its
/// content inside on its BackgroundColor.
/// </summary>
public class RawPanel : Frame
{
}

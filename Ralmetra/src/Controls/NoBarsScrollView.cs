using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A horizontal scroll view that shows no scroll bars and no over-scroll glow (its platform
/// handler of the same name draws it so).
/// </summary>
public class NoBarsScrollView : ScrollView
{
    public NoBarsScrollView()
    {
        Orientation = ScrollOrientation.Horizontal;
    }
}

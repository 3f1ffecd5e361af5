using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The scroll view that holds a whole tab page's content (its platform handler scrolls it).
/// </summary>
public class PageContentScrollView : ScrollView
{
}

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;

namespace Ralmetra.Extensions;

public static class ElementExtensions
{
    /// <summary>
    /// Releases a view that leaves the screen: every element in its tree (itself included) that
    /// is an ITearDownElement is torn down, and every element's behaviors are detached.
    /// </summary>
    public static void TearDown(this Element element)
    {
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().ToList())
        {
            child.TearDown();
        }

        (element as ITearDownElement)?.TearDown();
        (element as VisualElement)?.Behaviors.Clear();
    }

    /// <summary>
    /// The safe-area insets (notch, home indicator) of the page the element stands on; zero off
    /// iOS or before the element is on a page.
    /// </summary>
    public static Thickness GetSafeAreaInsets(this Element element)
    {
        var page = element as Page ?? element.FindParent<Page>();
        return page == null ? new Thickness(0) : Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.GetSafeAreaInsets(page);
    }

    private static T FindParent<T>(this Element element) where T : Element
    {
        for (var parent = element.Parent; parent != null; parent = parent.Parent)
        {
            if (parent is T found)
            {
                return found;
            }
        }

        return null;
    }
}

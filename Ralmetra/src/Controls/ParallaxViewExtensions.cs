using System;
using System.Linq;

namespace Ralmetra.Controls;

public static class ParallaxViewExtensions
{
    /// <summary>
    /// Called as the page that holds the pager goes: the item views that keep subscriptions
    /// (IDisposable) release them.
    /// </summary>
    public static void Dispose(this ParallaxView parallax)
    {
        foreach (var item in parallax.Children.OfType<IDisposable>().ToList())
        {
            item.Dispose();
        }
    }
}

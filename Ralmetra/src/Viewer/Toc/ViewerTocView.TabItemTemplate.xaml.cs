/*
 * Builds the template that turns each bound item into a styled TabItem whose text tracks the
 * item's Title.
 */
using System;
using Ralmetra.Controls;
using Ralmetra.Theme;
using Microsoft.Maui.Controls;

namespace Ralmetra.Viewer.Toc
{
    public partial class ViewerTocView : ContentView, IDisposable
    {
        #region Data Templates
        public static DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each item the template realizes, so every item gets its
            // own TabItem.
            DataTemplate tabItemTemplate = new Microsoft.Maui.Controls.DataTemplate(() =>
            {
                Ralmetra.Controls.TabItem tabItem = new Ralmetra.Controls.TabItem();
                // Each TabItem gets its own name scope, so names registered inside one generated
                // item do not collide with another's.
                Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(tabItem, new Microsoft.Maui.Controls.Internals.NameScope());
                // A dynamic resource is looked up again whenever the "TocTabItemStyle" entry
                // changes, so a swapped style reaches existing tabs.
                tabItem.SetDynamicResource(Microsoft.Maui.Controls.VisualElement.StyleProperty, "TocTabItemStyle");
                // The OneWay mode pushes Title changes from the item's binding context into the
                // tab text but sends nothing back.
                tabItem.SetBinding(Ralmetra.Controls.TabItem.TextProperty, new Binding(nameof(ISelectableItem.Title), BindingMode.OneWay));
                return tabItem;
            });
            return (tabItemTemplate);
        }

        #endregion
    }
}

/*
 * Binds a table-of-contents view's controls to view-model members by property name and closes open
 * swipe rows on request. The back button, title, tab host and parallax pages all bind to the view
 * model; Position is shared by the tab host and the parallax pages. CloseSwipeListRequested walks
 * the item views and closes each swipe view that is not disposed, and OnDispose releases the
 * stored subscription.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using static Ralmetra.Events.UiEvents;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Viewer.Toc;

public partial class ViewerTocView : ContentView, IDisposable
{
    private void InitializeBindings()
    {
        BackButton.SetBinding(Button.CommandProperty, new Binding(nameof(IViewerTocViewModel.GoBackCommand)));
        // Visibility reuses the command binding through IsNotNullConverter, so the button shows
        // only while GoBackCommand is non-null.
        BackButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IViewerTocViewModel.GoBackCommand), converter: new IsNotNullConverter()));
        TitleLabel.SetBinding(Label.TextProperty, new Binding(nameof(IViewerTocViewModel.Title)));

        HostView.SetBinding(TabHostView.TabSelectedCommandProperty, new Binding(nameof(IViewerTocViewModel.SwitchTabCommand)));
        HostView.SetBinding(TabHostView.TabsProperty, new Binding(nameof(IViewerTocViewModel.TocTabs)));
        // The tab row and the tab pages bind Position to the same view-model value, so scrolling the header row
        // and the page set keeps them on one index; the view model must expose Position as a
        // two-way settable value for this to hold.
        HostView.SetBinding(TabHostView.SelectedIndexProperty, new Binding(nameof(IViewerTocViewModel.Position)));

        Parallax.SetBinding(ParallaxView.ItemsSourceProperty, new Binding(nameof(IViewerTocViewModel.Tabs)));
        // Binding CurrentIndex to Position ties the visible page to the tab host's SelectedIndex.
        Parallax.SetBinding(ParallaxView.CurrentIndexProperty, new Binding(nameof(IViewerTocViewModel.Position)));
    }

    private sealed class IsNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a boxed bool: null gives false, anything else true.
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    private void OnDispose()
    {
        _swipeViewCloseAllSubscription.Dispose();
    }

    void CloseSwipeListRequested(SwipeViewCloseAllRequest e)
    {
        foreach (var viewerTocListItemView in _viewerTocListViewItems)
        {
            // Item views whose swipe view is already disposed are skipped, so IsOpen is only set
            // on live views.
            var isDisposed = viewerTocListItemView.RightSwipeView.IsDisposed();
            this.LogDebug($"CloseSwipeListRequested IsDisposed={isDisposed}");
            if (!isDisposed)
            {
                viewerTocListItemView.RightSwipeView.IsOpen = false;
            }
        }
    }
}

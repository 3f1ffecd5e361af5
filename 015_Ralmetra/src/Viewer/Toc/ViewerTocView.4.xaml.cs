using System;
using System.Reactive;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Prism.Events;
using Ralmetra.Events.Comm;
using Ralmetra.Events.ViewerEvents;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using ObservableFactory = Ralmetra.Core.Utils.Client.ObservableFactory;

namespace Ralmetra.Viewer.Toc;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewerTocView : ContentView, IDisposable
{
    public ViewerTocView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Unhooks the close-all handler so the view model stops calling into this view once it is
    /// disposed.
    /// </summary>
    private void OnDispose()
    {
        TocVM.SwipeViewCloseAllRequestHandler -= CloseSwipeListRequested;
    }

    /// <summary>
    /// Closes every item's right swipe view, skipping those already disposed so only live views are
    /// changed.
    /// </summary>
    void CloseSwipeListRequested(SwipeViewCloseAllRequest e)
    {
        foreach (var viewerTocListItemView in _viewerTocListViewItems)
        {
            var isDisposed = viewerTocListItemView.RightSwipeView.IsDisposed();
            this.LogDebug($"CloseSwipeListRequested IsDisposed={isDisposed}");
            if (!isDisposed)
            {
                viewerTocListItemView.RightSwipeView.IsOpen = false;
            }
        }
    }
}

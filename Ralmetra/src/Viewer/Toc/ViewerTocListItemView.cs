using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Viewer.Toc;

/// <summary>
/// A bookmark's or quote's row of the contents panel: its content in RightSwipeView, which swipes
/// aside to the delete action; the action runs the list's ExtendedSideCommand with the row's item.
/// </summary>
public class ViewerTocListItemView : ContentView
{
    public ViewerTocListItemView(View content, SwappableListView list)
    {
        var delete = new SwipeItem { Text = StringResources.BookshelvesRemoveData };
        delete.SetBinding(MenuItem.CommandProperty, new Binding(nameof(SwappableListView.ExtendedSideCommand), source: list));
        delete.SetBinding(MenuItem.CommandParameterProperty, ".");
        RightSwipeView = new ViewerTocSwipeView { Content = content, RightItems = new SwipeItems { delete } };
        Content = RightSwipeView;
    }

    public ViewerTocSwipeView RightSwipeView { get; }
}

/// <summary>
/// A row's swipe view that tells whether it stands open and whether its platform view is gone.
/// </summary>
public class ViewerTocSwipeView : SwipeView
{
    private bool _isOpen;
    private bool _isDisposed;

    public ViewerTocSwipeView()
    {
        SwipeEnded += (_, e) => _isOpen = e.IsOpen;
        HandlerChanging += (_, e) => _isDisposed |= e.OldHandler != null && e.NewHandler == null;
    }

    /// <summary>
    /// Set, it opens the row to its right items or closes it.
    /// </summary>
    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            if (value)
            {
                Open(OpenSwipeItem.RightItems);
            }
            else
            {
                Close();
            }

            _isOpen = value;
        }
    }

    public bool IsDisposed() => _isDisposed;
}

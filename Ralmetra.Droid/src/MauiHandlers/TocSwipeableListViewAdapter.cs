/*
 * Adds swipe state to the list adapter: the single swiped-open row, with -1 meaning none, and the
 * swipe width converted once from 82 dp to pixels. NotifySwiped records the state and rebinds, and
 * replacing the items clears it.
 */
using System;
using Android.Content;
using Android.Runtime;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using View = Android.Views.View;
using Ralmetra.Controls;
using Ralmetra.Droid.MauiHandlers.Swipe;
using System.Collections.ObjectModel;

namespace Ralmetra.Droid.MauiHandlers;

public abstract class TocSwipeableListViewAdapter<TTocItem>: TocListViewAdapter<SwappableListView, TTocItem>
    , ISwipeableAdapter
{
    protected int SwipedPosition { get; private set; } = -1;
    private const int SwipeMaxWidthDp = 82;
    
    public float SwipeMaxWidthPx { get; }

    protected TocSwipeableListViewAdapter(
        Context context,
        SwappableListView element,
        ObservableCollection<TTocItem> items) : base(element, items)
    {
        if (context is null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // ToPixels scales by display density, e.g. 82 dp at density 2.0 gives 164 px.
        SwipeMaxWidthPx = context.ToPixels(SwipeMaxWidthDp);
    }

    public override void UpdateItems(ObservableCollection<TTocItem> items)
    {
        // Cleared because the old position would point into the previous collection.
        SwipedPosition = -1;
        base.UpdateItems(items);
    }

    /// <summary>
    /// Only clears the state; unlike NotifySwiped, no rebind is posted.
    /// </summary>
    public void ResetSwipedPosition() => SwipedPosition = -1;

    public void NotifySwiped(int position, bool isSwiped)
    {
        // Swiping another row replaces the previous one, and any close clears the state whatever
        // the position.
        SwipedPosition = isSwiped ? position : -1;
        MainThread.BeginInvokeOnMainThread(NotifyDataSetChanged);
    }
}

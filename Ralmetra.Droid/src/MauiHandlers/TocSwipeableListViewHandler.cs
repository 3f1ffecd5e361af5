/*
 * Adds swipe support to the list handler: CreatePlatformView adds a SwipeableScrollViewListener to
 * the RecyclerView, and subclasses call AttachTouchHelper with their adapter to handle swipes
 * through an ItemTouchHelper. ReleaseResources always detaches the touch helper but removes the
 * scroll listener only once DisconnectHandler has run.
 */
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Controls;
using Android.Widget;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.MauiHandlers.Swipe;
using Optional;
using ListView = Microsoft.Maui.Controls.ListView;

namespace Ralmetra.Droid.MauiHandlers;

public abstract class TocSwipeableListViewHandler<TListView, TAdapter> : TocListViewHandler<TListView, TAdapter>
    where TListView : ListView
    where TAdapter : RecyclerView.Adapter
{
    private Option<ItemTouchHelper> _touchHelper = Option.None<ItemTouchHelper>();
    private Option<SwipeableScrollViewListener> _scrollListener = Option.None<SwipeableScrollViewListener>();
    private bool _shouldReleaseListener;

    protected override RelativeLayout CreatePlatformView()
    {
        // The base call comes first because it creates the RecyclerView the listener is added to.
        var ret = base.CreatePlatformView();
        var listener = new SwipeableScrollViewListener();
        RecyclerView.AddOnScrollListener(listener);
        _scrollListener = listener.Some();
        
        return ret;
    }

    protected void AttachTouchHelper(ISwipeableAdapter adapter)
    {
        var touchHelper = new ItemTouchHelper(new SwipeToDeleteCallback(adapter));
        touchHelper.AttachToRecyclerView(RecyclerView);
        _touchHelper = touchHelper.Some();
    }

    protected override void DisconnectHandler(RelativeLayout platformView)
    {
        // Set before the base call, since the base DisconnectHandler calls ReleaseResources;
        // releases caused by an unsupported ItemsSource keep the scroll listener.
        _shouldReleaseListener = true;
        base.DisconnectHandler(platformView);
    }

    protected override void ReleaseResources()
    {
        if (_shouldReleaseListener)
        {
            _scrollListener.MatchSome(sl => RecyclerView.RemoveOnScrollListener(sl));
            _scrollListener.Dispose();
            _scrollListener = Option.None<SwipeableScrollViewListener>();
        }

        // Passing null detaches the helper from its RecyclerView before the reference is dropped.
        _touchHelper.MatchSome(touchHelper => touchHelper.AttachToRecyclerView(null));
        _touchHelper.Dispose();
        _touchHelper = Option.None<ItemTouchHelper>();
        
        base.ReleaseResources();
    }
}

/*
 * Connects an EbookBookmarkListView to the swipeable list handler using the bookmark adapter.
 * UpdateItemsSource builds the adapter and its touch helper on first use and afterwards only swaps
 * its items. Close-all swipe requests and the control's page up and page down events become
 * RecyclerView actions, and these subscriptions share one CompositeDisposable disposed on
 * disconnect.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Viewer.Toc;
using Microsoft.Maui.Controls;
using Android.Widget;
using Optional;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookBookmarkListViewHandler : TocSwipeableListViewHandler<EbookBookmarkListView, EbookBookmarkListViewAdapter>
{
    private readonly CompositeDisposable _subscriptions = new();

    protected override RelativeLayout CreatePlatformView()
    {
        var view = base.CreatePlatformView();

        // Tells the RecyclerView that adapter content changes do not change its own size.
        RecyclerView.HasFixedSize = true;

        EventsHub.EventsStream<SwipeViewCloseAllRequest>()
            .Subscribe(_ =>
            {
                // Clears the adapter's swipe state as well as the views, so later binds do not
                // reopen the row.
                Adapter.MatchSome(adapter => adapter.ResetSwipedPosition());
                RecyclerView.ResetSwipeViewHolders();
            })
            .DisposeWith(_subscriptions);

        return view;
    }

    protected override void ConnectHandler(RelativeLayout platformView)
    {
        // The base call runs UpdateItemsSource and the scroll subscription first.
        base.ConnectHandler(platformView);

        // When VirtualControl yields nothing, no page handlers are subscribed.
        this.VirtualControl().MatchSome(virtualControl =>
        {
            Observable.FromEventPattern(
                    h => virtualControl.PageDownRequested += h,
                    h => virtualControl.PageDownRequested -= h)
                .ObserveOnUI()
                .Subscribe(_ => HandlePageDownRequested())
                .DisposeWith(_subscriptions);
            Observable.FromEventPattern(
                    h => virtualControl.PageUpRequested += h,
                    h => virtualControl.PageUpRequested -= h)
                .ObserveOnUI()
                .Subscribe(_ => HandlePageUpRequested())
                .DisposeWith(_subscriptions);
        });
    }

    private void HandlePageDownRequested()
    {
        if (RecyclerView.GetLayoutManager() is not LinearLayoutManager layoutManager)
        {
            return;
        }

        // An empty list has nothing to page through, so the request is ignored.
        if (layoutManager.ItemCount == 0)
        {
            return;
        }
        
        layoutManager.ScrollPageDownForFixedItemHeight();
    }

    private void HandlePageUpRequested()
    {
        if (RecyclerView.GetLayoutManager() is not LinearLayoutManager layoutManager)
        {
            return;
        }

        if (layoutManager.ItemCount == 0)
        {
            return;
        }
        
        layoutManager.ScrollPageUpForFixedItemHeight();
    }

    protected override void UpdateItemsSource()
    {
        // Only an ObservableCollection of BookmarkItemModel is bound; null or any other source
        // releases the adapter and touch helper.
        if (VirtualView.ItemsSource is ObservableCollection<BookmarkItemModel> itemsSource)
        {
            Adapter.Match(
                adapter => adapter.UpdateItems(itemsSource),
                () =>
                {
                    var adapter = new EbookBookmarkListViewAdapter(RecyclerView.Context, VirtualView, itemsSource);
                    RecyclerView.SetAdapter(adapter);
                    // The touch helper is created together with the first adapter, so it is
                    // attached once per adapter.
                    AttachTouchHelper(adapter);
                    Adapter = adapter.Some();
                });
        }
        else
        {
            ReleaseResources();
        }
    }


    protected override void DisconnectHandler(RelativeLayout platformView)
    {
        // Disposed before the base call, which goes on to ReleaseResources.
        _subscriptions.Dispose();
        base.DisconnectHandler(platformView);
    }
}

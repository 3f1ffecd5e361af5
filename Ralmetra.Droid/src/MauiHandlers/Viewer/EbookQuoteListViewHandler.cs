/*
 * Shows quotes as swipeable rows in an Android list and pages the list up or down when the shared
 * control asks. The adapter is created the first time a quote collection arrives and is reused
 * after that. A close-all swipe event clears every open swipe row. For paging, ConnectHandler
 * inflates one off-screen quote layout. Each item's height is measured on that layout, so the
 * scroll helpers can page through rows of different heights. All subscriptions go into one
 * disposable, which DisconnectHandler releases before it disposes the measuring views.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Viewer.Toc;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookQuoteListViewHandler : TocSwipeableListViewHandler<EbookQuoteListView, EbookQuoteListViewAdapter>
{
    /// <summary>
    /// Holds the close-all subscription made in CreatePlatformView and the two paging subscriptions
    /// made in ConnectHandler, so one Dispose call ends all of them.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// A detached copy of the row layout, used only to measure text. It is never added to the
    /// screen, and every height calculation overwrites its two text views.
    /// </summary>
    private View _quoteLayout;
    private TextView _titleTextView;
    private TextView _timestampTextView;

    protected override RelativeLayout CreatePlatformView()
    {
        var relativeLayout = base.CreatePlatformView();

        // When the adapter does not exist yet, only the RecyclerView's swipe holders are reset.
        EventsHub.EventsStream<SwipeViewCloseAllRequest>()
            .Subscribe(_ =>
            {
                Adapter.MatchSome(adapter => adapter.ResetSwipedPosition());
                RecyclerView.ResetSwipeViewHolders();
            })
            .DisposeWith(_subscriptions);

        return relativeLayout;
    }

    protected override void UpdateItemsSource()
    {
        // The `as` cast gives null both for a missing source and for a source of another type, and
        // both cases release the adapter's resources.
        var itemsSource = VirtualView.ItemsSource as ObservableCollection<QuoteItemModel>;
        if (itemsSource != null)
        {
            // Only the first non-null source builds the adapter and attaches the swipe touch
            // helper; later sources just hand the new collection to the existing adapter.
            Adapter.Match(
                adapter => adapter.UpdateItems(itemsSource),
                () =>
                {
                    var swipeableAdapter = new EbookQuoteListViewAdapter(RecyclerView.Context, VirtualView, itemsSource);
                    RecyclerView.SetAdapter(swipeableAdapter);
                    AttachTouchHelper(swipeableAdapter);
                    Adapter = Option.Some(swipeableAdapter);
                });
        }
        else
        {
            ReleaseResources();
        }
    }

    protected override void ConnectHandler(RelativeLayout platformView)
    {
        base.ConnectHandler(platformView);

        // ValueOrFailure throws if inflation fails or either id is missing, so the handler fails
        // to connect instead of measuring later with null views.
        _quoteLayout = GetQuoteLayout().ValueOrFailure();
        _titleTextView = _quoteLayout.FindViewById<TextView>(Resource.Id.title).SomeNotNull().ValueOrFailure();
        _timestampTextView = _quoteLayout.FindViewById<TextView>(Resource.Id.timestampView).SomeNotNull().ValueOrFailure();

        // If no virtual control is available, no paging subscriptions are made and page requests
        // are ignored.
        this.VirtualControl().MatchSome(virtualControl =>
        {
            Observable.FromEventPattern(h => virtualControl.PageDownRequested += h, h => virtualControl.PageDownRequested -= h)
                .ObserveOnUI()
                .Subscribe(_ => HandlePageDownRequested())
                .DisposeWith(_subscriptions);

            Observable.FromEventPattern(h => virtualControl.PageUpRequested += h, h => virtualControl.PageUpRequested -= h)
                .ObserveOnUI()
                .Subscribe(_ => HandlePageUpRequested())
                .DisposeWith(_subscriptions);
        });
    }

    private Option<View> GetQuoteLayout()
    {
        // Inflating with a null root means the layout's root layout_ attributes are not applied,
        // which is acceptable because the view is only measured.
        var containedContext = RecyclerView.Context.SomeNotNull();
        var layoutInflater = containedContext.FlatMap(context => LayoutInflater.FromContext(context).SomeNotNull());

        return layoutInflater.FlatMap(layoutInflater => layoutInflater
            .Inflate(Resource.Layout.epubitem_viewer_toc_quote, null).SomeNotNull()
        );
    }

    private void HandlePageDownRequested()
    {
        // The explicit cast throws if ItemsSource is some other collection type, unlike the `as`
        // cast in UpdateItemsSource.
        this.VirtualControl()
            .Map(x => (ObservableCollection<QuoteItemModel>)x.ItemsSource)
            .MatchSome(itemsSource =>
            {
                // Paging needs item positions from a LinearLayoutManager; other managers and an
                // empty list leave the scroll position unchanged.
                if (RecyclerView.GetLayoutManager() is not LinearLayoutManager linearLayoutManager)
                {
                    return;
                }

                if (linearLayoutManager.ItemCount == 0)
                {
                    return;
                }

                linearLayoutManager
                    .ScrollPageDownForVariableItemHeight(itemsSource, CalculateItemLayoutHeight(), linearLayoutManager.Height);
            });
    }

    private Func<QuoteItemModel, int> CalculateItemLayoutHeight()
    {
        // The returned function mutates the one shared layout on each call, so calls must not
        // overlap. The paging handlers run on the UI thread because of ObserveOnUI. With a list
        // 1080 px wide, the width is fixed at exactly 1080 and the height is left unbounded, so
        // the measured height grows with the number of wrapped text lines.
        return item =>
        {
            _titleTextView.Text = item.Content;
            _timestampTextView.Text = item.FormattedTime;
            var widthSpec = View.MeasureSpec.MakeMeasureSpec(RecyclerView.Width, MeasureSpecMode.Exactly);
            var heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            _quoteLayout.Measure(widthSpec, heightSpec);

            return _quoteLayout.MeasuredHeight;
        };
    }

    private void HandlePageUpRequested()
    {
        this.VirtualControl()
            .Map(x => (ObservableCollection<QuoteItemModel>)x.ItemsSource)
            .MatchSome(itemsSource =>
            {
                if (RecyclerView.GetLayoutManager() is not LinearLayoutManager linearLayoutManager)
                {
                    return;
                }

                if (linearLayoutManager.ItemCount == 0)
                {
                    return;
                }

                linearLayoutManager.ScrollPageUpForVariableItemHeight(itemsSource, CalculateItemLayoutHeight(), linearLayoutManager.Height);
            });
    }

    protected override void DisconnectHandler(RelativeLayout platformView)
    {
        // Subscriptions are disposed first so that no page request can reach
        // CalculateItemLayoutHeight while its views are being disposed.
        _subscriptions.Dispose();

        _quoteLayout.Dispose();
        _titleTextView.Dispose();
        _timestampTextView.Dispose();

        base.DisconnectHandler(platformView);
    }
}

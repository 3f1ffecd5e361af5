/*
 * Connects EbookChapterListView to its Android RecyclerView. UpdateItemsSource creates a single
 * EbookChapterListViewAdapter on first use and passes any later collection to that same adapter.
 * ConnectHandler wires the view's page-up and page-down events to scroll handlers, and
 * HandleScrollToRequested jumps to a given item. DisconnectHandler releases the adapter and the
 * event subscriptions before the base class tears down the view.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Extensions;
using Ralmetra.Viewer.Toc;
using Microsoft.Maui.Controls;
using Optional;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookChapterListViewHandler : TocListViewHandler<EbookChapterListView, EbookChapterListViewAdapter>
{
    /// <summary>
    /// Collects the page-event subscriptions made in ConnectHandler; they are released together in
    /// DisconnectHandler.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    protected override RelativeLayout CreatePlatformView()
    {
        RelativeLayout? result = base.CreatePlatformView();
        // Tells RecyclerView that changes to the adapter's content never change its own size, so
        // it can skip relayout of itself on each change.
        RecyclerView.HasFixedSize = true;
        return result;
    }

    protected override void UpdateItemsSource()
    {
        // Only an ObservableCollection of ViewerTocItemModel is bound. Any other source, including
        // null, releases resources instead.
        if (VirtualView.ItemsSource is ObservableCollection<ViewerTocItemModel> itemsSource)
        {
            // An existing adapter is reused through UpdateItems, so the RecyclerView keeps the
            // same adapter. A new one is created, attached and stored only while Adapter is None.
            Adapter.Match(adapter => { adapter.UpdateItems(itemsSource); },
                          () =>
                          {
                              var adapter = new EbookChapterListViewAdapter(VirtualView, itemsSource);
                              RecyclerView.SetAdapter(adapter);
                              Adapter = adapter.Some();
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
        this.VirtualControl<EbookChapterListView, RelativeLayout>()
            .MatchSome(virtualControl =>
                       {
                           // Both page events are observed on the UI thread because the handlers
                           // scroll the RecyclerView.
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

    /// <summary>
    /// Scrolls one page down, but only when the layout manager is a LinearLayoutManager.
    /// </summary>
    private void HandlePageDownRequested()
    {
        if (RecyclerView.GetLayoutManager() is not LinearLayoutManager layoutManager)
        {
            return;
        }

        // An empty list has no page to move to, so the scroll call is skipped.
        if (layoutManager.ItemCount == 0)
        {
            return;
        }

        layoutManager.ScrollPageDownForFixedItemHeight();
    }

    /// <summary>
    /// Mirror of HandlePageDownRequested, scrolling one page up under the same two conditions.
    /// </summary>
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

    /// <summary>
    /// The adapter and the subscriptions are released first, while the platform view still exists,
    /// and only then does the base class disconnect.
    /// </summary>
    protected override void DisconnectHandler(RelativeLayout platformView)
    {
        Adapter.Dispose();
        _subscriptions.Dispose();
        base.DisconnectHandler(platformView);
    }

    /// <summary>
    /// The curried action is lifted into an option and applied to Adapter and then to the item, so
    /// it runs only when both are present. The item is read from the event args through
    /// ScrollToRequestedEventArgsItemProperty and must be a ViewerTocItemModel.
    /// </summary>
    protected override void HandleScrollToRequested(ScrollToRequestedEventArgs e)
        => ((Action<EbookChapterListViewAdapter, ViewerTocItemModel>)((adapter, item) =>
                                                                       {
                                                                           int indexOf = adapter.Items.IndexOf(item);
                                                                           // IndexOf gives -1 for an item that is not in the
                                                                           // list, and such a request is ignored. An offset of
                                                                           // 0 puts the found item at the top edge.
                                                                           if (indexOf >= 0)
                                                                           {
                                                                               LinearLayoutManager.ScrollToPositionWithOffset(indexOf, 0);
                                                                           }
                                                                       }))
           .ToFunc()
           .Some()
           .Apply(Adapter)
           .Apply((ScrollToRequestedEventArgsItemProperty.GetValue(e) as ViewerTocItemModel).SomeNotNull());
}

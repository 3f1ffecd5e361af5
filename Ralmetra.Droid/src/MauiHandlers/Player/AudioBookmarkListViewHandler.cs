/*
 * Android handler for the bookmark list, built on a swipeable list handler whose RecyclerView is
 * marked fixed-size. The virtual control's page-up and page-down events are turned into UI-thread
 * scrolls of one page, using the fixed-item-height variant. Items must be an ObservableCollection
 * of bookmark models. The first such collection creates the adapter and swipe touch helper, and
 * later ones go to the existing adapter. Any other source releases resources. The event
 * subscriptions live from ConnectHandler until DisconnectHandler.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Player.Toc;
using Microsoft.Maui.Platform;
using Optional;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Ralmetra.Droid.MauiHandlers.Player;

public class AudioBookmarkListViewHandler : TocSwipeableListViewHandler<AudioBookmarkListView, AudioBookmarkListViewAdapter>
{
  protected override RelativeLayout CreatePlatformView()
  {
    var platformView = base.CreatePlatformView();

    // Tells RecyclerView that adapter changes do not change its own size, so it can skip relayout
    // of itself on item updates.
    RecyclerView.HasFixedSize = true;

    return platformView;
  }

  protected override void ConnectHandler(RelativeLayout platformView)
  {
    base.ConnectHandler(platformView);

    this.VirtualControl().MatchSome(virtualControl =>
    {
      Observable
        .FromEventPattern(h => virtualControl.PageDownRequested += h, h => virtualControl.PageDownRequested -= h)
        .ObserveOnUI()
        .Subscribe(_ => HandlePageDownRequested())
        .DisposeWith(_subscriptions);

      Observable
        .FromEventPattern(h => virtualControl.PageUpRequested += h, h => virtualControl.PageUpRequested -= h)
        .ObserveOnUI()
        .Subscribe(_ => HandlePageUpRequested())
        .DisposeWith(_subscriptions);
    });
  }

  private readonly CompositeDisposable _subscriptions = new();

  private void HandlePageDownRequested()
  {
    // Nothing scrolls unless the layout manager is linear and holds at least one item; the same
    // guard applies to page up.
    if (RecyclerView.GetLayoutManager() is not LinearLayoutManager linearLayoutManager ||
        linearLayoutManager.ItemCount == 0)
      return;

    linearLayoutManager.ScrollPageDownForFixedItemHeight();
  }

  private void HandlePageUpRequested()
  {
    if (RecyclerView.GetLayoutManager() is not LinearLayoutManager linearLayoutManager ||
        linearLayoutManager.ItemCount == 0)
      return;

    linearLayoutManager.ScrollPageUpForFixedItemHeight();
  }

  protected override void UpdateItemsSource()
  {
    var source = VirtualView.ItemsSource;

    if (source is System.Collections.ObjectModel.ObservableCollection<Ralmetra.Player.Toc.IAudioBookmarkModel> itemsSource)
    {
      Adapter.Match(
        adapter => adapter.UpdateItems(itemsSource),
        () =>
        {
          var adapter = new AudioBookmarkListViewAdapter(RecyclerView.Context, VirtualView, itemsSource);

          RecyclerView.SetAdapter(adapter);
          // The swipe touch helper is attached only when the adapter is first created, not on
          // later item updates.
          AttachTouchHelper(adapter);

          Adapter = Option.Some(adapter);
        });
    }
    else
    {
      ReleaseResources();
    }
  }

  protected override void DisconnectHandler(RelativeLayout platformView)
  {
    // Disposing the composite detaches both page event handlers from the virtual control before
    // the base tears down the view.
    _subscriptions.Dispose();

    base.DisconnectHandler(platformView);
  }
}

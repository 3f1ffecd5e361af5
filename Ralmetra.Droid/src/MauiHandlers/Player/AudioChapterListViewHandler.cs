/*
 * Android handler for the chapter list, whose rows can differ in height. On connect it inflates a
 * detached copy of the chapter row layout and keeps its title and size views. Page-up and
 * page-down requests from the virtual control are handled on the UI thread by scrolling one page.
 * Each item's height for that scroll is found by filling the copy with the item's text and
 * measuring it at the RecyclerView's width. UpdateItemsSource creates the adapter for the first
 * chapter collection and updates it afterward; any other source releases resources.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Player.Toc;
using Optional;
using Optional.Unsafe;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Ralmetra.Droid.MauiHandlers.Player;

public class AudioChapterListViewHandler : TocListViewHandler<AudioChapterListView, AudioChapterListViewAdapter>
{
  /// <summary>
  /// These hold a detached row layout and its text views, used only for measuring; they are null
  /// until ConnectHandler sets them.
  /// </summary>
  private View _audioChapterLayout = null!;
  private TextView _titleTextView = null!;
  private TextView _sizeLabelTextView = null!;

  protected override void UpdateItemsSource()
  {
    var source = VirtualView.ItemsSource;

    if (source is System.Collections.ObjectModel.ObservableCollection<Ralmetra.Player.Toc.IAudioChapterModel> itemsSource)
    {
      Adapter.Match(
        adapter => adapter.UpdateItems(itemsSource),
        () =>
        {
          var adapter = new AudioChapterListViewAdapter(VirtualView, itemsSource);
          RecyclerView.SetAdapter(adapter);
          Adapter = Option.Some(adapter);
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

    // ValueOrFailure throws if the context, the inflater or the inflated view is missing, so
    // connecting fails instead of leaving these fields null.
    _audioChapterLayout = GetAudioChapterLayout().ValueOrFailure();
    _titleTextView = (_audioChapterLayout.FindViewById<TextView>(Resource.Id.titleTextView)).SomeNotNull().ValueOrFailure();
    _sizeLabelTextView = (_audioChapterLayout.FindViewById<TextView>(Resource.Id.sizeLabel)).SomeNotNull().ValueOrFailure();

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
    // Requests are ignored if ItemsSource is not a chapter collection; UpdateItemsSource frees the
    // adapter in that case, but the page events stay subscribed.
    this.VirtualControl()
      .FlatMap(x => (x.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Ralmetra.Player.Toc.IAudioChapterModel>).SomeNotNull())
      .MatchSome(itemsSource =>
      {
        if (RecyclerView.GetLayoutManager() is not LinearLayoutManager linearLayoutManager ||
            linearLayoutManager.ItemCount == 0)
          return;

        // The page size is the layout manager's height in pixels, and each item's height comes
        // from the measuring function.
        linearLayoutManager.ScrollPageDownForVariableItemHeight(
          itemsSource,
          CalculateItemLayoutHeight(),
          linearLayoutManager.Height);
      });
  }

  /// <summary>
  /// The returned function overwrites the text of the shared measuring views on every call, so it
  /// has to run on the UI thread, where the page handlers run.
  /// </summary>
  private Func<Ralmetra.Player.Toc.IAudioChapterModel, int> CalculateItemLayoutHeight()
  {
    return item =>
    {
      _titleTextView.Text = item.Title;
      _sizeLabelTextView.Text = item.FileInfo;

      // Exactly at the list width makes text wrap as it would in a real row. Unspecified height
      // lets the layout report its full natural height, so a title that wraps to two lines
      // measures taller than one that fits on one line.
      var widthSpec = View.MeasureSpec.MakeMeasureSpec(RecyclerView.Width, MeasureSpecMode.Exactly);
      var heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

      _audioChapterLayout.Measure(widthSpec, heightSpec);

      return _audioChapterLayout.MeasuredHeight;
    };
  }

  private void HandlePageUpRequested()
  {
    this.VirtualControl()
      .FlatMap(x => (x.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Ralmetra.Player.Toc.IAudioChapterModel>).SomeNotNull())
      .MatchSome(itemsSource =>
      {
        if (RecyclerView.GetLayoutManager() is not LinearLayoutManager linearLayoutManager ||
            linearLayoutManager.ItemCount == 0)
          return;

        linearLayoutManager.ScrollPageUpForVariableItemHeight(
          itemsSource,
          CalculateItemLayoutHeight(),
          linearLayoutManager.Height);
      });
  }

  /// <summary>
  /// Inflating with a null root gives a view with no parent, so measuring it never touches the
  /// visible list.
  /// </summary>
  private Option<View> GetAudioChapterLayout() =>
    RecyclerView.Context.SomeNotNull()
      .FlatMap(context => (LayoutInflater.FromContext(context)).SomeNotNull())
      .FlatMap(layoutInflater => (layoutInflater.Inflate(Resource.Layout.droid_audio_chapter_page, null)).SomeNotNull());

  protected override void DisconnectHandler(RelativeLayout platformView)
  {
    _subscriptions.Dispose();

    // The handler created these measuring views itself, so it disposes them here after the
    // subscriptions and before the base disconnect.
    _audioChapterLayout.Dispose();
    _titleTextView.Dispose();
    _sizeLabelTextView.Dispose();

    base.DisconnectHandler(platformView);
  }
}

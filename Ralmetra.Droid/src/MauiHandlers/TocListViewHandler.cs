/*
 * Hosts a MAUI ListView as a RelativeLayout inflated from a layout resource, whose RecyclerView
 * gets a vertical LinearLayoutManager. The property mapper sends ItemsSource changes to the
 * abstract UpdateItemsSource, which ConnectHandler also calls, so subclasses create or refresh
 * their adapter there. ConnectHandler forwards each ScrollToRequested event to the overridable
 * HandleScrollToRequested, and DisconnectHandler drops that subscription and calls
 * ReleaseResources. RecyclerView and LinearLayoutManager are only set by CreatePlatformView.
 */
using System;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui;
using System.Reflection;
using Android.Views;
using Android.Widget;
using Ralmetra.Core.Utils.Client;
using System.Reactive.Linq;
using Microsoft.Maui.Platform;
using System.Reactive.Disposables;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using ListView = Microsoft.Maui.Controls.ListView;

namespace Ralmetra.Droid.MauiHandlers;

/// <summary>
/// Abstract <see cref="TocListViewHandler{TListView, TAdapter}"/> class.
/// </summary>
/// <typeparam name="TListView">Target <see cref="ListView"/> element.</typeparam>
/// <typeparam name="TAdapter">Used <see cref="RecyclerView.Adapter"/> in <see cref="TListView"/> element.</typeparam>
public abstract class TocListViewHandler<TListView, TAdapter>: ViewHandler<TListView, RelativeLayout>
    where TListView : ListView
    where TAdapter : RecyclerView.Adapter
{
    /// <summary>
    /// <see cref="RecyclerView"/> control used in platform view.
    /// </summary>
    protected RecyclerView RecyclerView { get; private set; } = null!;

    /// <summary>
    /// <see cref="ListView"/>'s <see cref="Adapter"/>.
    /// </summary>
    protected Option<TAdapter> Adapter { get; set; } = Option.None<TAdapter>();
    
    /// <summary>
    /// <see cref="LinearLayoutManager"/> control used in platform view.
    /// </summary>
    protected LinearLayoutManager LinearLayoutManager { get; private set; } = null!;

    /// <summary>
    /// Built on the base view mapper, so standard view properties still map, and adds only
    /// ItemsSource.
    /// </summary>
    private static readonly IPropertyMapper<TListView, TocListViewHandler<TListView, TAdapter>>
        TocListViewPropertyMapper = new PropertyMapper<TListView, TocListViewHandler<TListView, TAdapter>>(
            ViewHandler.ViewMapper)
        {
            [nameof(ListView.ItemsSource)] = UpdateItemsSource
        };
    
    /// <summary>
    /// Reflects the non-public instance property named Item on ScrollToRequestedEventArgs; the
    /// lookup runs again on each access because nothing caches it.
    /// </summary>
    protected static PropertyInfo ScrollToRequestedEventArgsItemProperty =>
        typeof(ScrollToRequestedEventArgs)
            .GetProperty("Item", BindingFlags.Instance | BindingFlags.NonPublic)!;

    protected TocListViewHandler() : base(TocListViewPropertyMapper) { }

    protected abstract void UpdateItemsSource();

    /// <summary>
    /// Static bridge matching the mapper's delegate shape; it forwards to the handler's own
    /// override.
    /// </summary>
    private static void UpdateItemsSource(TocListViewHandler<TListView, TAdapter> handler, TListView listView)
    {
        handler.UpdateItemsSource();
    }

    protected override RelativeLayout CreatePlatformView()
    {
        var listView = global::Android
            .Views
            .LayoutInflater
            .From(Context)
            .SomeNotNull()
            .FlatMap(li => li
                .Inflate(Resource.Layout.RalmetraListView, null)
                .SomeNotNull())
            .Match(v =>
                {
                    // Throws InvalidCastException if the layout's root view is not a
                    // RelativeLayout.
                    var ret = (RelativeLayout)v;

                    RecyclerView = ret.FindViewById<RecyclerView>(Resource.Id.recycler_view);

                    if (RecyclerView is null)
                    {
                        throw new InflateException("Unable to inflate RecyclerView");
                    }

                    // With no item animator, the full rebinds from NotifyDataSetChanged happen
                    // without change animations.
                    RecyclerView.SetItemAnimator(null);

                    LinearLayoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
                    RecyclerView.SetLayoutManager(LinearLayoutManager);

                    RecyclerView.OverScrollMode = OverScrollMode.Never;

                    return ret;
                },
                () => throw new InflateException("Unable to inflate TocListView"));

        return listView;
    }

    /// <summary>
    /// Assigning a new disposable disposes the one it replaces, so reconnecting never leaves two
    /// ScrollToRequested subscriptions alive.
    /// </summary>
    private readonly SerialDisposable _scrollSubscription = new();

    protected override void ConnectHandler(RelativeLayout platformView)
    {
        // Binds the current ItemsSource on connect; later changes arrive through the mapper.
        UpdateItemsSource();
        
        _scrollSubscription.Disposable = Observable
            .FromEventPattern<ScrollToRequestedEventArgs>(
                h => VirtualView.ScrollToRequested += h,
                h => VirtualView.ScrollToRequested -= h)
            .ObserveOnUI()
            .Select(x => x.EventArgs)
            .Subscribe(HandleScrollToRequested);

        base.ConnectHandler(platformView);
    }

    protected override void DisconnectHandler(RelativeLayout platformView)
    {
        // An empty disposable ends the ScrollToRequested subscription while keeping the
        // SerialDisposable usable for the next ConnectHandler.
        _scrollSubscription.Disposable = Disposable.Empty;
        ReleaseResources();

        base.DisconnectHandler(platformView);
    }

    /// <summary>
    /// Empty by default; subclasses override it to act on scroll requests.
    /// </summary>
    protected virtual  void HandleScrollToRequested(ScrollToRequestedEventArgs e)
    {
    }

    protected virtual void ReleaseResources()
    {
        // The adapter is detached before it is disposed, and the option returns to None so a
        // subclass's next UpdateItemsSource builds a new one.
        RecyclerView.SetAdapter(null);
        Adapter.Dispose();
        Adapter = Option.None<TAdapter>();
    }
}

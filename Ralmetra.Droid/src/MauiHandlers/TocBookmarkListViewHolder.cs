/*
 * Holds one bookmark row of a table-of-contents list. The constructor finds the row's child views,
 * sets their font, and turns clicks on the content area and the delete button into the list
 * element's tap or side command, run with the row's model. Click subscriptions are gathered in one
 * composite and released when the holder is disposed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Card;
using JetBrains.Annotations;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.MauiHandlers.Swipe;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Theme;
using Microsoft.Maui;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Linq;
using Optional.Unsafe;

namespace Ralmetra.Droid.MauiHandlers;

public class TocBookmarkListViewHolder<TTocItem> : TocViewHolderBase<SwappableListView, TTocItem>, ISwipeableViewHolder
{
    /// <summary>
    /// Gathers the click subscriptions, so Dispose can end them all at once.
    /// </summary>
    private readonly CompositeDisposable _localSubscriptions = new CompositeDisposable();

    public LinearLayout ContentContainer { get; }
    
    public TextView TitleView { get; }

    public TextView LocationInPublicationView { get; }

    public TextView TimestampView { get; }

    public View SeparatorView { get; }

    public TocBookmarkListViewHolder(View itemView, SwappableListView element) : base(itemView, element)
    {
        // If the item view is not a ViewGroup, the constructor stops here and every view property
        // stays null.
        if (itemView is not ViewGroup viewGroup)
            return;

        var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
        
        // ValueOrFailure throws when a required child view is missing, so each of these ids must
        // exist in the row layout.
        ContentContainer = viewGroup.FindViewById<LinearLayout>(Resource.Id.toc_Item_Container)
            .SomeNotNull().ValueOrFailure();
        // Unlike the other children, a missing content area is tolerated and simply gets no click
        // handling.
        viewGroup.FindViewById<DroidTappableView>(Resource.Id.toc_Item_ContentArea).SomeNotNull()
            .MatchSome(view =>
            {
                // Ripple is turned off whenever IsSupportedEink is true.
                view.DisableRippleEffect = DeviceSupportChecker.IsSupportedEink;
                
                // FromEventPattern attaches the click handler on subscribe and detaches it when
                // the subscription is disposed.
                Observable.FromEventPattern(h => view.Click += h, h => view.Click -= h)
                    .ObserveOnUI()
                    .Subscribe(_ => HandleTappableViewClicked())
                    .DisposeWith(_localSubscriptions);
            });
        TitleView = viewGroup.FindViewById<TextView>(Resource.Id.toc_Item_Title).SomeNotNull()
            .ValueOrFailure();
        TitleView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
        LocationInPublicationView = viewGroup.FindViewById<TextView>(Resource.Id.toc_Item_Location)
            .SomeNotNull().ValueOrFailure();
        LocationInPublicationView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
        TimestampView = viewGroup.FindViewById<TextView>(Resource.Id.toc_Item_Timestamp).SomeNotNull()
            .ValueOrFailure();
        TimestampView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
        SeparatorView = viewGroup.FindViewById<View>(Resource.Id.toc_Item_Separator).SomeNotNull()
            .ValueOrFailure();

        var deleteTappableView = viewGroup.FindViewById<DroidTappableView>(Resource.Id.toc_Item_DeleteButton).SomeNotNull()
            .ValueOrFailure();
        Observable.FromEventPattern(h => deleteTappableView.Click += h, h => deleteTappableView.Click -= h)
            .ObserveOnUI()
            .Subscribe(_ => HandleDeleteItemClicked())
            .DisposeWith(_localSubscriptions);
    }


    /// <summary>
    /// Runs TapItemCommand with the model only when the element, that command and the model are all
    /// present; CanExecute is not checked first.
    /// </summary>
    void HandleTappableViewClicked()
    {
        Option.Some<Func<ICommand, TTocItem, Unit>>(ActionExtensions.ToFunc<ICommand, TTocItem>((command, model) =>
            {
                command.Execute(model);
            }))
            .Apply(Element.FlatMap(lv => lv.TapItemCommand.SomeNotNull())).Apply(Model);
    }

    /// <summary>
    /// Delete clicks run the element's ExtendedSideCommand with the same model, under the same
    /// conditions as a tap.
    /// </summary>
    void HandleDeleteItemClicked()
    {
        Option.Some<Func<ICommand, TTocItem, Unit>>(ActionExtensions.ToFunc<ICommand, TTocItem>((command, model) =>
            {
                command.Execute(model);
            }))
            .Apply(Element.FlatMap(lv => lv.ExtendedSideCommand.SomeNotNull())).Apply(Model);
    }

    protected override void Dispose(bool disposing)
    {
        // Disposed before the base, so no click reaches the handlers while the holder tears down.
        _localSubscriptions.Dispose();

        base.Dispose(disposing);
    }
}

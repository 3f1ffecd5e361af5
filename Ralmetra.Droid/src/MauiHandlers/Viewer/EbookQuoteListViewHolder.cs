/*
 * Holds one quote row. The constructor finds the row's child views and sets the Roboto typeface on
 * the title and timestamp. It also wires clicks on the content area and on an optional delete
 * button. A tap runs the list's TapItemCommand and a delete runs ExtendedSideCommand, each with
 * the holder's current Model. The click subscriptions last until the holder is disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.MauiHandlers.Swipe;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Toc;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookQuoteListViewHolder : TocViewHolderBase<SwappableListView, QuoteItemModel>, ISwipeableViewHolder
{
    private readonly CompositeDisposable _localSubscriptions = new();

    public EbookQuoteListViewHolder(View itemView, SwappableListView element) : base(itemView, element)
    {
        // If the item view is not a ViewGroup, the constructor returns early and every view
        // property stays null.
        if (itemView is not ViewGroup viewGroup)
        {
            return;
        }

        var fonts = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

        // Each required child view throws through ValueOrFailure when its id is missing. The
        // delete view below is optional and is only wired if it is found.
        ContentContainer = viewGroup.FindViewById<LinearLayout>(Resource.Id.contentContainer).SomeNotNull().ValueOrFailure()!;

        var viewContainer = viewGroup.FindViewById<DroidTappableView>(Resource.Id.viewContainer).SomeNotNull().ValueOrFailure()!;
        Observable.FromEventPattern(h => viewContainer.Click += h, h => viewContainer.Click -= h)
            .ObserveOnUI()
            .Subscribe(_ => HandleTappableViewClicked())
            .DisposeWith(_localSubscriptions);

        // The ripple is turned off when DeviceSupportChecker reports an e-ink device.
        viewContainer.DisableRippleEffect = DeviceSupportChecker.IsSupportedEink;

        TitleView = viewGroup.FindViewById<TextView>(Resource.Id.title).SomeNotNull().ValueOrFailure()!;
        TitleView.SetTypeface(fonts.Roboto, TypefaceStyle.Normal);

        CircleView = viewGroup.FindViewById<View>(Resource.Id.circle).SomeNotNull().ValueOrFailure()!;

        TimestampView = viewGroup.FindViewById<TextView>(Resource.Id.timestampView).SomeNotNull().ValueOrFailure()!;
        TimestampView.SetTypeface(fonts.Roboto, TypefaceStyle.Normal);

        SeparatorView = viewGroup.FindViewById<View>(Resource.Id.separatorView).SomeNotNull().ValueOrFailure()!;

        viewGroup.FindViewById<DroidTappableView>(Resource.Id.deleteView).SomeNotNull()
            .MatchSome(view => Observable.FromEventPattern(h => view.Click += h, h => view.Click -= h)
                .ObserveOnUI()
                .Subscribe(_ => HandleDeleteItemClicked())
                .DisposeWith(_localSubscriptions)
            );
    }

    public LinearLayout ContentContainer { get; }

    public TextView TitleView { get; }

    public View CircleView { get; }

    public TextView TimestampView { get; }

    public View SeparatorView { get; }

    private void HandleTappableViewClicked()
    {
        // The function is applied to each Option in turn, so the command runs only when the list
        // element exists, its TapItemCommand is non-null and Model has a value. If any is missing,
        // nothing runs, and the resulting Option<Unit> is discarded.
        Option.Some<Func<ICommand, QuoteItemModel, System.Reactive.Unit>>(
                new Action<ICommand, QuoteItemModel>((command, model) => command.Execute(model)).ToFunc()
            )
            .Apply(Element.FlatMap(lv => lv.TapItemCommand.SomeNotNull()))
            .Apply(Model);
    }

    private void HandleDeleteItemClicked()
    {
        // Follows the same rule as the tap handler, but uses ExtendedSideCommand, which the delete
        // button triggers.
        Option.Some<Func<ICommand, QuoteItemModel, System.Reactive.Unit>>(
                new Action<ICommand, QuoteItemModel>((command, model) => command.Execute(model)).ToFunc()
            )
            .Apply(Element.FlatMap(lv => lv.ExtendedSideCommand.SomeNotNull()))
            .Apply(Model);
    }

    protected override void Dispose(bool disposing)
    {
        // The click subscriptions are disposed before the base class releases the views they are
        // attached to.
        _localSubscriptions.Dispose();
        base.Dispose(disposing);
    }
}

/*
 * Holds the views of one chapter row and turns a tap on that row into execution of the list's
 * TapItemCommand with the row's item. The constructor finds the tappable container, main layout,
 * title and separator in the inflated cell. The adapter then writes to these views and sets Model
 * during binding, and HandleTappableViewClicked reads Model when a click arrives. Dispose ends the
 * click subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Toc;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookChapterListViewHolder : TocViewHolderBase<EbookChapterListView, ViewerTocItemModel>
{
    public           FrameLayout                 MainLayout                { get; }
    public           TextView                    TitleView                 { get; }
    public           View                        SeparatorView             { get; }
    /// <summary>
    /// Owns the click subscription so that Dispose detaches the Click handler.
    /// </summary>
    private readonly SerialDisposable            _tappableViewClickSubscription = new();

    public EbookChapterListViewHolder(View itemView, EbookChapterListView element) : base(itemView, element)
    {
        // An item view that is not a ViewGroup returns early, leaving MainLayout, TitleView and
        // SeparatorView unset.
        if (itemView is not ViewGroup layout)
        {
            return;
        }

        IDroidTypefaceManager typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

        // The tappable container is optional; when it is absent, the row has no click handling at
        // all.
        layout.FindViewById<DroidTappableView>(Resource.Id.cell_tappable_container)
              .SomeNotNull()
              .MatchSome(view =>
                         {
                             _tappableViewClickSubscription.Disposable = Observable.FromEventPattern(h => view.Click += h, h => view.Click -= h)
                                                                                    .ObserveOnUI()
                                                                                    .Subscribe(_ => HandleTappableViewClicked());
                             // The ripple is turned off on devices that DeviceSupportChecker
                             // reports as supported e-ink.
                             view.DisableRippleEffect = DeviceSupportChecker.IsSupportedEink;
                         });

        // The three content views are required: ValueOrFailure throws when a lookup returns null.
        MainLayout = layout.FindViewById<FrameLayout>(Resource.Id.EBOOK_CHAPTER_VIEW_CELL_MAIN_LAYOUT)
                           .SomeNotNull()
                           .ValueOrFailure();
        TitleView  = layout.FindViewById<TextView>(Resource.Id.EBOOK_CHAPTER_VIEW_CELL_TITLE_VIEW)
                           .SomeNotNull()
                           .ValueOrFailure();
        TitleView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);
        SeparatorView = layout.FindViewById<View>(Resource.Id.ebook_chapter_view_cell_separator)
                              .SomeNotNull()
                              .ValueOrFailure();
    }

    /// <summary>
    /// The command runs only when the element, its TapItemCommand and Model are all present; if any
    /// one is None, the tap is ignored. The Unit return lets the lambda fit the Func that is
    /// applied to the options.
    /// </summary>
    private void HandleTappableViewClicked()
        => ((Func<ICommand, ViewerTocItemModel, Unit>)((command, model) =>
                                                       {
                                                           command.Execute(model);
                                                           return Unit.Default;
                                                       }))
           .Some()
           .Apply(Element.FlatMap(lv => lv.TapItemCommand.SomeNotNull()))
           .Apply(Model);

    /// <summary>
    /// The click subscription is disposed before base disposal, whether or not the call is a
    /// managed dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _tappableViewClickSubscription.Dispose();
        base.Dispose(disposing);
    }
}

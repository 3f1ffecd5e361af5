/*
 * Holds the views of one search-result row. Tapping the row runs the list's TapItemCommand with
 * the bound result. The result and position text use the Roboto typeface from the resolved
 * typeface manager. The adapter sets the text through UpdateResultText and the public
 * PositionTextView and SeparatorView. The click subscription lasts until the holder is disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Epub;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Unsafe;
using Color = Microsoft.Maui.Graphics.Color;
using TypefaceStyle = Android.Graphics.TypefaceStyle;

namespace Ralmetra.Droid.MauiHandlers.Viewer
{
    public class SearchViewerListViewHolder : TocViewHolderBase<ViewerListView, EpubTextSearchResult>
    {
        private readonly TextView _resultTextView;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public TextView PositionTextView { get; }

        public View SeparatorView { get; }

        public SearchViewerListViewHolder(View itemView, ViewerListView element) : base(itemView, element)
        {
            // An item view that is not a ViewGroup gets no click wiring and none of its child
            // views are looked up.
            if (itemView is not ViewGroup viewGroup)
            {
                return;
            }

            var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

            viewGroup
                .FindViewById<DroidTappableView>(2131231060)
                .SomeNotNull()
                .MatchSome(view =>
                {
                    Observable
                        .FromEventPattern(
                            h => view.Click += h,
                            h => view.Click -= h)
                        .ObserveOnUI()
                        .Subscribe(_ => HandleTappableViewClicked())
                        .DisposeWith(_subscriptions);

                    // The ripple effect is turned off on e-ink devices that DeviceSupportChecker
                    // reports.
                    view.DisableRippleEffect = DeviceSupportChecker.IsSupportedEink;
                });

            // ValueOrFailure throws when a child view is missing, so a wrong layout fails when the
            // holder is built.
            _resultTextView = viewGroup.FindViewById<TextView>(2131230979).SomeNotNull().ValueOrFailure();
            _resultTextView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);

            PositionTextView = viewGroup.FindViewById<TextView>(2131230918).SomeNotNull().ValueOrFailure();
            PositionTextView.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Normal);

            SeparatorView = viewGroup.FindViewById<View>(2131231009).SomeNotNull().ValueOrFailure();
        }

        /// <summary>
        /// Both arguments are required. The base colour shows wherever the formatted text does not
        /// set a colour of its own.
        /// </summary>
        public void UpdateResultText(EpubTextSearchResult item, Color baseTextColor)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (baseTextColor == null)
            {
                throw new ArgumentNullException(nameof(baseTextColor));
            }

            _resultTextView.SetTextColor(baseTextColor.ToPlatform());
            _resultTextView.TextFormatted = item.GetFormattedText();
        }

        private void HandleTappableViewClicked()
        {
            // Apply feeds the optional command, and then the optional model, into the wrapped
            // function, so Execute receives the row's bound search result.
            var executeCommand = ActionExtensions
                .ToFunc<ICommand, EpubTextSearchResult>((command, model) => command.Execute(model))
                .Some();

            executeCommand
                .Apply(Element.FlatMap(vm => vm.TapItemCommand.SomeNotNull()))
                .Apply(Model);
        }

        protected override void Dispose(bool disposing)
        {
            // The base dispose runs first. The click subscription is released only on an explicit
            // dispose, not from a finalizer.
            base.Dispose(disposing);

            if (disposing)
            {
                _subscriptions.Dispose();
            }
        }
    }
}

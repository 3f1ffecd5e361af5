/*
 * Connects a ViewerListView of EPUB text search results to a RecyclerView. It creates the
 * SearchViewerListViewAdapter for the first collection and passes later collections to that
 * adapter. On connect it inflates one off-screen copy of the search item layout and keeps its two
 * text views as a template for measuring. Page-down and page-up requests from the virtual control
 * are moved to the UI thread and turned into scrolls. Each scroll distance depends on the measured
 * height of every result. DisconnectHandler disposes the subscriptions and the template views.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Epub;
using Ralmetra.Mobile.UI;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.MauiHandlers.Viewer
{
    public class SearchViewerListViewHandler : TocListViewHandler<ViewerListView, SearchViewerListViewAdapter>
    {
        /// <summary>
        /// Holds both page-request subscriptions so they can be released together in
        /// DisconnectHandler.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        /// <summary>
        /// A template view that is never attached to a window. It is reused for every height
        /// measurement.
        /// </summary>
        private View _searchItemLayout;
        private TextView _resultTextView;
        private TextView _positionTextView;
        
        protected override void UpdateItemsSource()
        {
            // Any other collection type, or null, releases resources instead of binding.
            if (VirtualView.ItemsSource is ObservableCollection<EpubTextSearchResult> items)
            {
                // Only the first collection creates and attaches an adapter. After that, the
                // existing adapter receives the new items.
                Adapter.Match(
                    adapter => adapter.UpdateItems(items),
                    () =>
                    {
                        var adapter = new SearchViewerListViewAdapter(VirtualView, items);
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
            
            // ValueOrFailure throws if there is no context, no inflater or no inflated view, so
            // connecting fails at once.
            _searchItemLayout = GetSearchItemLayout().ValueOrFailure();

            _resultTextView = _searchItemLayout.FindViewById<TextView>(2131230979).SomeNotNull().ValueOrFailure();
            _positionTextView = _searchItemLayout.FindViewById<TextView>(2131230918).SomeNotNull().ValueOrFailure();
            
            this.VirtualControl()
                .MatchSome(virtualControl =>
                {
                    // Both events are observed on the UI thread, because the handlers measure and
                    // scroll views.
                    Observable
                        .FromEventPattern(
                            h => virtualControl.PageDownRequested += h,
                            h => virtualControl.PageDownRequested -= h)
                        .ObserveOnUI()
                        .Subscribe(_ => HandlePageDownRequested())
                        .DisposeWith(_subscriptions);

                    Observable
                        .FromEventPattern(
                            h => virtualControl.PageUpRequested += h,
                            h => virtualControl.PageUpRequested -= h)
                        .ObserveOnUI()
                        .Subscribe(_ => HandlePageUpRequested())
                        .DisposeWith(_subscriptions);
                });
        }

        private void HandlePageDownRequested()
        {
            // The direct cast requires ItemsSource to be an ExtendedObservableCollection; any
            // other type throws when a page request arrives.
            this.VirtualControl()
                .Map(x => (ExtendedObservableCollection<EpubTextSearchResult>)x.ItemsSource)
                .MatchSome(itemsSource =>
                {
                    if (RecyclerView.GetLayoutManager() is not LinearLayoutManager layoutManager)
                    {
                        return;
                    }

                    // With no items there is nothing to scroll.
                    if (layoutManager.ItemCount == 0)
                    {
                        return;
                    }

                    // One page is the layout manager's own height. Item heights come from the
                    // template measurement.
                    layoutManager.ScrollPageDownForVariableItemHeight(itemsSource, CalculateItemLayoutHeight(), layoutManager.Height);
                });
        }

        private Option<View> GetSearchItemLayout()
        {
            // The view is inflated with no parent, so its size comes only from the explicit
            // measure specs in CalculateItemLayoutHeight.
            return RecyclerView.Context
                .SomeNotNull()
                .FlatMap(context => LayoutInflater.FromContext(context).SomeNotNull())
                .FlatMap(layoutInflater => layoutInflater.Inflate(2131427538, null).SomeNotNull());
        }

        private Func<EpubTextSearchResult, int> CalculateItemLayoutHeight()
        {
            // The returned function overwrites the shared template text views on every call. It
            // must therefore run on the UI thread, one item at a time, as the page handlers do.
            return item =>
            {
                _resultTextView.TextFormatted = item.GetFormattedText();
                _positionTextView.Text = item.PositionText;

                // The width is fixed to the list width and the height is left unspecified, so
                // wrapped text sets the height. A result that wraps onto more lines measures
                // taller.
                var widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(RecyclerView.Width, MeasureSpecMode.Exactly);
                var heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

                _searchItemLayout.Measure(widthMeasureSpec, heightMeasureSpec);

                return _searchItemLayout.MeasuredHeight;
            };
        }
        
        private void HandlePageUpRequested()
        {
            // Mirrors the page-down handler but scrolls upward, with the same layout-manager and
            // empty-list checks.
            this.VirtualControl()
                .Map(x => (ExtendedObservableCollection<EpubTextSearchResult>)x.ItemsSource)
                .MatchSome(itemsSource =>
                {
                    if (RecyclerView.GetLayoutManager() is not LinearLayoutManager layoutManager)
                    {
                        return;
                    }

                    if (layoutManager.ItemCount == 0)
                    {
                        return;
                    }

                    layoutManager.ScrollPageUpForVariableItemHeight(itemsSource, CalculateItemLayoutHeight(), layoutManager.Height);
                });
        }

        protected override void DisconnectHandler(RelativeLayout platformView)
        {
            // Subscriptions are disposed first, so no page request can reach the template after
            // its views are disposed.
            _subscriptions.Dispose();
            _searchItemLayout?.Dispose();
            _resultTextView?.Dispose();
            _positionTextView?.Dispose();
            base.DisconnectHandler(platformView);
        } 
    }
}

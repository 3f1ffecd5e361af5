using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Events.Viewer;
using Ralmetra.Mobile.Common.Data;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Viewer.Toc;

/// <summary>
/// The contents panel's parts that InitializeComponent names: its controls, the loader of a tab's
/// header, the lists of its three tabs (contents, bookmarks, quotes; a row's tap goes to its
/// entry) and its colours, the Day, Night or Sepia styles of the view model's mode.
/// </summary>
public partial class ViewerTocView
{
    private ViewerTocView TocViewPage;
    private Ralmetra.Controls.ImageButton BackButton;
    private TabHostView HostView;
    private ParallaxView Parallax;
    private Label TitleLabel;
    private readonly IDisposable _swipeViewCloseAllSubscription;

    /// <summary>
    /// The bookmarks' and quotes' rows made so far, closed on each SwipeViewCloseAllRequest.
    /// </summary>
    private readonly List<ViewerTocListItemView> _viewerTocListViewItems = new();

    /// <summary>
    /// The styles the panel took last (none before the first panel is bound): the platform's lists
    /// start from them, and follow each ViewerTocThemeUpdated after.
    /// </summary>
    public static Option<ViewerViewEvents.ViewerTocThemeUpdated> CurrentTheme { get; private set; }

    /// <summary>
    /// Makes a tab's header (ViewerTabHostViewDataTemplate) from LoadDataTemplate.
    /// </summary>
    private sealed class TabTemplateLoader
    {
        public ViewerTocView root;
        public object[] parentValues;

        public object LoadDataTemplate() => ViewerTocView.LoadDataTemplate().CreateContent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is not IViewerTocViewModel viewModel)
        {
            return;
        }

        var prefix = viewModel.Mode switch
        {
            ViewerMode.Black => "Night",
            ViewerMode.Sepia => "Sepia",
            _ => "Day"
        };
        foreach (var key in Resources.Keys.Where(key => key.StartsWith(prefix, StringComparison.Ordinal)).ToList())
        {
            Resources[key.Substring(prefix.Length)] = Resources[key];
        }

        var theme = new ViewerViewEvents.ViewerTocThemeUpdated(
            (Style)Resources[Constants.Styles.TocGridStyle], (Style)Resources[Constants.Styles.TocContentLabelStyle],
            (Style)Resources[Constants.Styles.TocTimeLabelStyle], (Style)Resources[Constants.Styles.TocSeparatorStyle],
            (Style)Resources[Constants.Styles.ChapterLabelStyle]);
        CurrentTheme = theme.Some();
        ViewerViewEvents.ViewerTocThemeUpdated.Publish(theme);

        Parallax.ItemTemplate ??= new TabListSelector(this);
    }

    public void Dispose()
    {
        OnDispose();
        BindingContext = null;
    }

    /// <summary>
    /// The list of a tab's view model: the chapters, the bookmarks or the quotes, each row's tap
    /// running the list's TapItemCommand with its item (the platform's list draws its own rows); a
    /// bookmark's or quote's row swipes aside to its removal, the list's RemoveTextFragmentCommand.
    /// </summary>
    private sealed class TabListSelector(ViewerTocView owner) : DataTemplateSelector
    {
        private readonly DataTemplate _chapters = new DataTemplate(() =>
            List(owner, new EbookChapterListView(), "ViewerTocListViewStyle", () =>
            {
                var title = new EbookChapterLabel();
                title.SetDynamicResource(StyleProperty, "ChapterLabelStyle");
                title.SetBinding(Label.TextProperty, nameof(ViewerTocItemModel.Title));
                title.SetBinding(EbookChapterLabel.PositionProperty, nameof(ViewerTocItemModel.Position));
                return title;
            }));

        private readonly DataTemplate _bookmarks = new DataTemplate(() =>
            List(owner, new EbookBookmarkListView(), "SwappableListViewStyle", () => Row(
                nameof(BookmarkItemModel.Title), nameof(BookmarkItemModel.LocationInPublication), nameof(BookmarkItemModel.FormattedTime))));

        private readonly DataTemplate _quotes = new DataTemplate(() =>
            List(owner, new EbookQuoteListView(), "SwappableListViewStyle", () => Row(
                nameof(QuoteItemModel.Content), nameof(QuoteItemModel.FormattedTime))));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item switch
        {
            IBookmarkListViewModel => _bookmarks,
            IQuoteListViewModel => _quotes,
            _ => _chapters
        };

        private static ViewerListView List(ViewerTocView owner, ViewerListView list, string style, Func<View> row)
        {
            list.SetDynamicResource(StyleProperty, style);
            if (list is SwappableListView)
            {
                list.SetBinding(SwappableListView.ExtendedSideCommandProperty, nameof(IBookmarkListViewModel.RemoveTextFragmentCommand));
            }

            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(TocListViewModel.Items));
            list.SetBinding(ViewerListView.TapItemCommandProperty, nameof(TocListViewModel.ItemSelectedCommand));
            list.ItemTemplate = new DataTemplate(() =>
            {
                var view = row();
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ViewerListView.TapItemCommand), source: list));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                view.GestureRecognizers.Add(tap);
                if (list is SwappableListView swappable)
                {
                    var item = new ViewerTocListItemView(view, swappable);
                    owner._viewerTocListViewItems.Add(item);
                    view = item;
                }

                return new ViewCell { View = view };
            });
            return list;
        }

        /// <summary>
        /// A bookmark's or quote's row: its texts in one line, the time it was made last.
        /// </summary>
        private static View Row(params string[] paths)
        {
            var row = new Label { FormattedText = new FormattedString() };
            row.SetDynamicResource(StyleProperty, "TocContentLabelStyle");
            foreach (var path in paths)
            {
                if (row.FormattedText.Spans.Count > 0)
                {
                    row.FormattedText.Spans.Add(new Span { Text = " " });
                }

                var span = new Span();
                span.SetBinding(Span.TextProperty, path);
                row.FormattedText.Spans.Add(span);
            }

            return row;
        }
    }
}

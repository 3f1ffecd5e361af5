/*
 * Binds text-search results to rows of a list and colors them from the search viewer's theme. The
 * separator and result-text colors come from SearchViewerThemeUpdated events. The latest event
 * seen before the adapter was created is replayed first. Each new event replaces both colors and
 * rebinds every row. Until a theme has arrived, binding sets only the model and position text.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Epub;
using Ralmetra.Extensions;
using Ralmetra.Viewer.Search;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Unsafe;
using ViewerViewEvents = Ralmetra.Events.Viewer.ViewerViewEvents;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class SearchViewerListViewAdapter : TocListViewAdapter<ViewerListView, EpubTextSearchResult>
{
    private readonly SerialDisposable _themeSubscription = new();
    /// <summary>
    /// Both colors are None until a theme event arrives; while they are None, binding leaves the
    /// row's existing colors untouched.
    /// </summary>
    private Option<Color> _separatorColor = Option.None<Color>();
    private Option<Color> _resultTextColor = Option.None<Color>();

    public SearchViewerListViewAdapter(ViewerListView element, ObservableCollection<EpubTextSearchResult> items) : base(element, items)
    {
        // StartWith feeds in the last known theme so a new adapter is colored at once. When there
        // is no last theme, the null placeholder is removed by the Where filter.
        _themeSubscription.Disposable = EventsHub.EventsStream<ViewerViewEvents.SearchViewerThemeUpdated>().ObserveOnUI()
            .StartWith(ViewerSearchView.LastSearchViewThemeEvent.ValueOr(() => null as ViewerViewEvents.SearchViewerThemeUpdated))
            .Where(themeEvent => themeEvent.SomeNotNull().HasValue)
            .Subscribe(UpdateStyleColors);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is not SearchViewerListViewHolder viewHolder)
        {
            return;
        }

        // The position is used directly as an index into Items, so Items must match what the
        // RecyclerView was last told about.
        var item = Items[position];
        viewHolder.Model = item.SomeNotNull();
        _resultTextColor.MatchSome(textColor => viewHolder.UpdateResultText(item, textColor));
        viewHolder.PositionTextView.Text = item.PositionText;
        _separatorColor.MatchSome(separatorColor => viewHolder.SeparatorView.SetBackgroundColor(separatorColor.ToPlatform()));
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var layoutInflater = LayoutInflater.From(parent.Context).SomeNotNull();
        var view = layoutInflater.FlatMap(li => li.Inflate(Resource.Layout.listitem_viewer_search, parent, false).SomeNotNull());

        // A failed inflation throws InflateException, because RecyclerView needs a holder returned
        // for every call.
        return view.Match(v => new SearchViewerListViewHolder(v, ElementHandle), () => throw new InflateException("Unable to create SearchViewerListViewHolder."));
    }

    private void UpdateStyleColors(ViewerViewEvents.SearchViewerThemeUpdated themeEvent)
    {
        // Both colors are replaced on every event, including with None when a style lacks the
        // named property.
        _separatorColor = themeEvent.MenuBoxStyle.GetPropertyValue<Color>("BackgroundColor");
        _resultTextColor = themeEvent.MenuResultLabelStyle.GetPropertyValue<Color>("TextColor");
        // NotifyDataSetChanged is posted to the main thread so that all visible rows rebind and
        // pick up the new colors.
        MainThread.BeginInvokeOnMainThread(NotifyDataSetChanged);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            // Giving the SerialDisposable an empty disposable disposes the theme subscription, so
            // no more rebinds are posted after disposal.
            _themeSubscription.Disposable = Disposable.Empty;
        }
    }
}

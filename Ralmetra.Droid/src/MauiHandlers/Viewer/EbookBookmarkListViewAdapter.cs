/*
 * Binds bookmark items to rows inflated from a bookmark cell layout, colored by the viewer's
 * table-of-contents theme. The constructor subscribes to theme updates, seeded with the current
 * theme, and each update stores four optional colors and posts a full rebind. OnBindViewHolder
 * sets the texts, applies whichever colors are present and shifts the swiped row left by the swipe
 * width. Dispose ends the theme subscription.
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
using Ralmetra.Events.Viewer;
using Ralmetra.Extensions;
using Ralmetra.Viewer.Toc;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Optional;
using Object = Java.Lang.Object;
using View = Android.Views.View;
using Label = Microsoft.Maui.Controls.Label;
using REventsViewer = Ralmetra.Events.Viewer.ViewerViewEvents;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookBookmarkListViewAdapter : TocSwipeableListViewAdapter<BookmarkItemModel>
{
    private readonly SerialDisposable _themeChangedSubscription = new();
    
    private Option<Color> _cellBackgroundColor = Option.None<Color>();
    private Option<Color> _contentLabelColor = Option.None<Color>();
    private Option<Color> _timeLabelColor = Option.None<Color>();
    private Option<Color> _separatorColor = Option.None<Color>();

    public EbookBookmarkListViewAdapter(
        Context context,
        EbookBookmarkListView element,
        ObservableCollection<BookmarkItemModel> items) : base(context, element, items)
    {
        // StartWith feeds the current theme first, so colors can be set without waiting for an
        // event; when there is none it feeds null, which the Where drops.
        _themeChangedSubscription.Disposable = EventsHub.EventsStream<REventsViewer.ViewerTocThemeUpdated>()
            .ObserveOnUI()
            .StartWith([ViewerTocView.CurrentTheme.ValueOr((REventsViewer.ViewerTocThemeUpdated)null!)])
            .Where(themeUpdateEvent => themeUpdateEvent.SomeNotNull().HasValue)
            .Subscribe(UpdateStyleColors);
    }

    private void UpdateStyleColors(REventsViewer.ViewerTocThemeUpdated themeUpdatedEvent)
    {
        // Each color is kept as an Option, and binding applies only those that hold a value.
        _cellBackgroundColor = themeUpdatedEvent.TocGridStyle.GetPropertyValue<Color>(nameof(VisualElement.BackgroundColor));
        _contentLabelColor = themeUpdatedEvent.TocContentLabelStyle.GetPropertyValue<Color>(nameof(Label.TextColor));
        _timeLabelColor = themeUpdatedEvent.TocTimeLabelStyle.GetPropertyValue<Color>(nameof(Label.TextColor));
        _separatorColor = themeUpdatedEvent.TocSeparatorStyle.GetPropertyValue<Color>(nameof(VisualElement.BackgroundColor));
        
        MainThread.BeginInvokeOnMainThread(NotifyDataSetChanged);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        // Holders of any other type are left unbound.
        if (holder is not TocBookmarkListViewHolder<BookmarkItemModel> viewHolder)
        {
            return;
        }

        var item = Items[position];

        viewHolder.Model = item.SomeNotNull();
        // Views are recycled, so every bind sets the offset: the swiped row moves left by
        // SwipeMaxWidthPx, e.g. -164 px at density 2.0, and all others return to 0.
        viewHolder.ContentContainer.TranslationX = position == SwipedPosition ? -SwipeMaxWidthPx : 0;

        // An absent color leaves the view's current color, which on a recycled row may come from
        // an earlier bind.
        _cellBackgroundColor.MatchSome(backgroundColor =>
            viewHolder.ContentContainer.SetBackgroundColor(backgroundColor.ToPlatform()));
        _contentLabelColor.MatchSome(contentLabelColor =>
            viewHolder.LocationInPublicationView.SetTextColor(contentLabelColor.ToPlatform()));
        viewHolder.LocationInPublicationView.Text = item.LocationInPublication;
        
        _contentLabelColor.MatchSome(contentLabelColor =>
            viewHolder.TitleView.SetTextColor(contentLabelColor.ToPlatform()));
        viewHolder.TitleView.Text = item.Title;
        
        // Re-measures and redraws the title once its new text is set.
        viewHolder.TitleView.RequestLayout();
        viewHolder.TitleView.PostInvalidate();
        
        viewHolder.TimestampView.Text = item.FormattedTime;
        
        _timeLabelColor.MatchSome(timeLabelColor =>
            viewHolder.TimestampView.SetTextColor(timeLabelColor.ToPlatform()));
        _separatorColor.MatchSome(separatorColor =>
            viewHolder.SeparatorView.SetBackgroundColor(separatorColor.ToPlatform()));
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        // parent supplies the layout parameters, and attachToRoot false leaves adding the view to
        // the RecyclerView.
        return LayoutInflater
            .From(parent.Context)
            .SomeNotNull()
            .FlatMap(li => li
                .Inflate(Resource.Layout.RalmetraBookmarkCell, parent, false)
                .SomeNotNull())
            .Match(
                v => new TocBookmarkListViewHolder<BookmarkItemModel>(v, ElementHandle),
                () => throw new InflateException("Unable to create TocBookmarkListViewHolder."));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Ends the theme subscription so the events stream stops calling into this adapter.
            _themeChangedSubscription.Dispose();
        }

        base.Dispose(disposing);
    }
}

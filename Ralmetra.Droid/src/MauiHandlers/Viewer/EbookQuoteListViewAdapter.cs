/*
 * Renders the quote rows of the e-book viewer's table of contents in a swipeable RecyclerView
 * list. The constructor subscribes to theme events, starting with the current theme.
 * UpdateStyleColors caches the background, content, time and separator colours and then posts a
 * rebind. OnBindViewHolder applies those colours along with each item's text, timestamp and colour
 * dot, and shifts the row sideways when it is the swiped one. OnCreateViewHolder inflates the
 * quote cell layout.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Viewer;
using Ralmetra.Extensions;
using Ralmetra.Viewer.Toc;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using Optional;
using Color = Android.Graphics.Color;
using Math = Java.Lang.Math;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookQuoteListViewAdapter : TocSwipeableListViewAdapter<QuoteItemModel>
{
    /// <summary>
    /// Holds the theme stream subscription so that Dispose can end it.
    /// </summary>
    private readonly SerialDisposable            _themeChangedSubscription     = new();
    /// <summary>
    /// Each colour stays None until a theme event sets it. While it is None, binding leaves that
    /// property of a recycled view as it was.
    /// </summary>
    private          Option<Microsoft.Maui.Graphics.Color> _cellBackgroundColor  = Option.None<Microsoft.Maui.Graphics.Color>();
    private          Option<Microsoft.Maui.Graphics.Color> _contentLabelColor    = Option.None<Microsoft.Maui.Graphics.Color>();
    private          Option<Microsoft.Maui.Graphics.Color> _timeLabelColor       = Option.None<Microsoft.Maui.Graphics.Color>();
    private          Option<Microsoft.Maui.Graphics.Color> _separatorColor       = Option.None<Microsoft.Maui.Graphics.Color>();

    public EbookQuoteListViewAdapter(Context context, EbookQuoteListView element, ObservableCollection<QuoteItemModel> items) : base(context, element, items)
    {
        // The current theme, if any, is emitted first so rows are styled at once. The null emitted
        // when no theme exists is removed by the Where filter.
        _themeChangedSubscription.Disposable = EventsHub.EventsStream<ViewerViewEvents.ViewerTocThemeUpdated>()
                                                        .ObserveOnUI()
                                                        .StartWith(ViewerTocView.CurrentTheme.ValueOr((ViewerViewEvents.ViewerTocThemeUpdated?)null))
                                                        .Where(themeUpdateEvent => themeUpdateEvent.SomeNotNull().HasValue)
                                                        .Subscribe(UpdateStyleColors);
    }

    /// <summary>
    /// The content and time labels both read a TextColor property, but from different styles. The
    /// rebind is posted to the main thread so that rows already visible pick up the new colours.
    /// </summary>
    private void UpdateStyleColors(ViewerViewEvents.ViewerTocThemeUpdated themeUpdatedEvent)
    {
        _cellBackgroundColor = themeUpdatedEvent.TocGridStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>("BackgroundColor");
        _contentLabelColor   = themeUpdatedEvent.TocContentLabelStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>(nameof(EbookQuoteListView.TextColor));
        _timeLabelColor      = themeUpdatedEvent.TocTimeLabelStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>(nameof(EbookQuoteListView.TextColor));
        _separatorColor      = themeUpdatedEvent.TocSeparatorStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>("BackgroundColor");
        MainThread.BeginInvokeOnMainThread(NotifyDataSetChanged);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is not EbookQuoteListViewHolder viewHolder)
        {
            return;
        }

        QuoteItemModel item = Items[position];

        viewHolder.Model                     = item.SomeNotNull();
        // Only the row at SwipedPosition is shifted left by the full swipe width; every other row
        // is reset to 0, because a recycled holder may still carry the offset of a previously
        // swiped row. For example, with SwipeMaxWidthPx at 200 the swiped row sits at -200 and all
        // the others at 0.
        viewHolder.ContentContainer.TranslationX = position == SwipedPosition ? -SwipeMaxWidthPx : 0;

        // The background is set on ContentContainer, the part that is translated, so the colour
        // moves with the content.
        _cellBackgroundColor.MatchSome(backgroundColor => { viewHolder.ContentContainer.SetBackgroundColor(backgroundColor.ToPlatform()); });
        viewHolder.TitleView.Text     = item.Content;
        _contentLabelColor.MatchSome(contentLabelColor => { viewHolder.TitleView.SetTextColor(contentLabelColor.ToPlatform()); });
        // SrcIn keeps the drawable's shape and alpha but replaces its colour with the item's
        // colour. Nothing happens if the circle view has no background.
        viewHolder.CircleView.Background.SomeNotNull().MatchSome(background => { background.SetColorFilter(item.Color.ToPlatform(), PorterDuff.Mode.SrcIn); });
        viewHolder.TimestampView.Text = item.FormattedTime;
        _timeLabelColor.MatchSome(timeLabelColor => { viewHolder.TimestampView.SetTextColor(timeLabelColor.ToPlatform()); });
        _separatorColor.MatchSome(separatorColor => { viewHolder.SeparatorView.SetBackgroundColor(separatorColor.ToPlatform()); });
    }

    /// <summary>
    /// The cell is inflated unattached so that RecyclerView can attach the row. A missing inflater
    /// or view throws InflateException.
    /// </summary>
    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        => LayoutInflater.From(parent.Context)
                         .SomeNotNull()
                         .FlatMap(li => li.Inflate(Resource.Layout.ebook_quote_cell, parent, false).SomeNotNull())
                         .Match(v => new EbookQuoteListViewHolder(v, ElementHandle), () => throw new InflateException("Unable to create EbookQuoteListViewHolder."));

    /// <summary>
    /// The theme subscription is ended on a managed dispose before base disposal runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _themeChangedSubscription.Dispose();
        }
        base.Dispose(disposing);
    }
}

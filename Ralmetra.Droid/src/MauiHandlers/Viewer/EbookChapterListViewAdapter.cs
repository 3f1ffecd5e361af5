/*
 * Renders the chapter rows of the e-book viewer's table of contents in an Android RecyclerView.
 * The constructor subscribes to theme-update events, starting with the current theme if one
 * exists. UpdateStyleColors caches the background, separator and text colours as options and then
 * asks the list to rebind. OnBindViewHolder combines those cached options with each item's depth
 * and position to set indentation, font size and colours on an EbookChapterListViewHolder.
 * OnCreateViewHolder inflates the cell layout, and the theme subscription lasts until Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Constants;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Viewer;
using Ralmetra.Extensions;
using Ralmetra.Viewer.Toc;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using Optional;
using Color = Android.Graphics.Color;
using LinearLayout = Android.Widget.LinearLayout;
using Thickness = Microsoft.Maui.Thickness;

namespace Ralmetra.Droid.MauiHandlers.Viewer;

public class EbookChapterListViewAdapter : TocListViewAdapter<EbookChapterListView, ViewerTocItemModel>
{
    /// <summary>
    /// Thickness handed to the margin converter; it is treated as dp, since the converted left
    /// margin goes through DpToPixels before it is used.
    /// </summary>
    private const           int                            MarginDepth           = 20;
    private const           int                            ZeroDepthFontSize     = 16;
    private const           int                            OtherDepthFontSize    = 12;
    private static readonly IntToThicknessConverter        MarginConverter       = new() { HasLeft = true, ThicknessValue = MarginDepth };
    /// <summary>
    /// Configured with 0 as the expected value and 16 and 12 as its two results; OnBindViewHolder
    /// feeds it the item's depth.
    /// </summary>
    private static readonly EqualIntValueConverter         FontSizeConverter     = new() { ExcpectedValue = 0, PositiveValue = ZeroDepthFontSize, NegativeValue = OtherDepthFontSize };
    /// <summary>
    /// Holds the theme stream subscription so that Dispose can end it.
    /// </summary>
    private readonly        SerialDisposable               _themeChangedSubscription = new();
    /// <summary>
    /// All four colour options stay None until the first theme event arrives. While a colour is
    /// None, binding leaves that view property alone, so a recycled row keeps whatever colour it
    /// was last given.
    /// </summary>
    private                 Option<Microsoft.Maui.Graphics.Color> _cellBackgroundColor = Option.None<Microsoft.Maui.Graphics.Color>();
    private                 Option<Microsoft.Maui.Graphics.Color> _separatorColor = Option.None<Microsoft.Maui.Graphics.Color>();
    private                 Option<Microsoft.Maui.Graphics.Color> _beforeCurrentColor = Option.None<Microsoft.Maui.Graphics.Color>();
    private                 Option<Microsoft.Maui.Graphics.Color> _afterCurrentColor = Option.None<Microsoft.Maui.Graphics.Color>();

    public EbookChapterListViewAdapter(EbookChapterListView element, ObservableCollection<ViewerTocItemModel> items) : base(element, items)
    {
        // StartWith emits the current theme at once, so rows are styled before any new event
        // arrives. When there is no current theme it emits null, and the Where filter drops that
        // null.
        _themeChangedSubscription.Disposable = EventsHub.EventsStream<ViewerViewEvents.ViewerTocThemeUpdated>()
                                                        .ObserveOnUI()
                                                        .StartWith(ViewerTocView.CurrentTheme.ValueOr((ViewerViewEvents.ViewerTocThemeUpdated?)null))
                                                        .Where(themeUpdateEvent => themeUpdateEvent.SomeNotNull().HasValue)
                                                        .Subscribe(UpdateStyleColors);
    }

    /// <summary>
    /// Each colour is read by property name from its theme style, and the resulting option replaces
    /// the cached one. The colours of rows already on screen change, so NotifyDataSetChanged is
    /// posted to the main thread to rebind them.
    /// </summary>
    private void UpdateStyleColors(ViewerViewEvents.ViewerTocThemeUpdated themeUpdatedEvent)
    {
        _cellBackgroundColor = themeUpdatedEvent.TocGridStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>("BackgroundColor");
        _separatorColor = themeUpdatedEvent.TocSeparatorStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>("BackgroundColor");
        _beforeCurrentColor = themeUpdatedEvent.ChapterLabelStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>(nameof(EbookChapterListView.BeforeCurrentColor));
        _afterCurrentColor = themeUpdatedEvent.ChapterLabelStyle.GetPropertyValue<Microsoft.Maui.Graphics.Color>(nameof(EbookChapterListView.AfterCurrentColor));
        MainThread.BeginInvokeOnMainThread(NotifyDataSetChanged);
    }

    /// <summary>
    /// A holder of any other type is left unbound.
    /// </summary>
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is not EbookChapterListViewHolder viewHolder)
        {
            return;
        }

        ViewerTocItemModel item     = Items[position];
        // These defaults (16 and no indent) are replaced by the converter results below.
        int                fontSize = ZeroDepthFontSize;
        Thickness          margins  = Thickness.Zero;
        // The converter results replace the defaults only when CurrentUICulture is non-null. Both
        // results are cast without a check, so the converters must return a Thickness and an int.
        CultureInfo.CurrentUICulture.SomeNotNull().MatchSome(cc =>
                                                                          {
                                                                              margins  = (Thickness)MarginConverter.Convert(item.Depth, null, null, cc)!;
                                                                              fontSize = (int)FontSizeConverter.Convert(item.Depth, null, null, cc)!;
                                                                          });

        // The dp left margin is converted to pixels once. The same pixel value indents both the
        // title and the separator, so the two line up.
        int leftMargin = Platform.CurrentActivity.DpToPixels(margins.Left);

        // The holder keeps the item as its Model so that a tap can pass it to the list's
        // TapItemCommand.
        viewHolder.Model = item.SomeNotNull();

        _cellBackgroundColor.MatchSome(backgroundColor => { viewHolder.MainLayout.SetBackgroundColor(backgroundColor.ToPlatform()); });
        // The text colour depends on where the item sits relative to the current chapter; see
        // GetTextColor.
        GetTextColor(item.Position).MatchSome(textColor => { viewHolder.TitleView.SetTextColor(textColor.ToPlatform()); });

        (viewHolder.TitleView.LayoutParameters as LinearLayout.LayoutParams).SomeNotNull().MatchSome(layoutParams => { layoutParams.SetMargins(leftMargin, 0, 0, 0); });
        viewHolder.TitleView.Text     = item.Title;
        viewHolder.TitleView.TextSize = fontSize;
        // The margins were changed by mutating the existing LayoutParams in place, and the view
        // does not apply them until a layout pass is requested.
        viewHolder.TitleView.RequestLayout();
        viewHolder.TitleView.PostInvalidate();
        (viewHolder.SeparatorView.LayoutParameters as LinearLayout.LayoutParams).SomeNotNull().MatchSome(layoutParams => { layoutParams.SetMargins(leftMargin, 0, 0, 0); });
        // The separator colour is applied only once a theme has supplied it.
        _separatorColor.MatchSome(sc => { viewHolder.SeparatorView.SetBackgroundColor(sc.ToPlatform()); });
    }

    /// <summary>
    /// The current item always uses the fixed Colors.RalmetraGreen, whatever the theme. Items
    /// before it use the before colour, and any other position falls to the after colour; either of
    /// these may still be None.
    /// </summary>
    private Option<Microsoft.Maui.Graphics.Color> GetTextColor(TocItemPosition position)
        => position switch
        {
            TocItemPosition.BeforeCurrent => _beforeCurrentColor,
            TocItemPosition.Current => Colors.RalmetraGreen.Some(),
            _ => _afterCurrentColor
        };

    /// <summary>
    /// The cell is inflated with attachToRoot false because RecyclerView attaches the row itself. A
    /// null inflater or view throws InflateException instead of returning no holder.
    /// </summary>
    public override RecyclerView.ViewHolder OnCreateViewHolder(global::Android.Views.ViewGroup parent, int viewType)
        => LayoutInflater.From(parent.Context)
                         .SomeNotNull()
                         .FlatMap(li => li.Inflate(Resource.Layout.ebook_chapter_cell, parent, false).SomeNotNull())
                         .Match(v => new EbookChapterListViewHolder(v, ElementHandle), () => throw new InflateException("Unable to create EbookChapterListViewHolder."));

    /// <summary>
    /// The theme subscription is ended only on a managed dispose, after the base class has
    /// disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            _themeChangedSubscription.Dispose();
        }
    }
}

/*
 * Binds audio bookmark models to swipeable rows of a RecyclerView. Theme colours are read once
 * when the adapter is built and applied again to each recycled row on bind. OnCreateViewHolder
 * inflates a row layout and wraps it in a TocBookmarkListViewHolder. OnBindViewHolder then fills
 * the title, location, timestamp and separator. The swipe state, SwipedPosition and
 * SwipeMaxWidthPx, comes from the base adapter.
 */
using System.Collections.ObjectModel;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Droid.Extensions;
using Ralmetra.Player.Toc;
using Ralmetra.Theme;
using Microsoft.Maui.Platform;
using Optional;
using AColor = Android.Graphics.Color;

namespace Ralmetra.Droid.MauiHandlers.Player
{
    public class AudioBookmarkListViewAdapter : TocSwipeableListViewAdapter<IAudioBookmarkModel>
    {
        private readonly AColor _cellBackgroundColor;
        private readonly AColor _contentLabelColor;
        private readonly AColor _timeLabelColor;
        private readonly AColor _separatorColor;

        /// <summary>
        /// Colours come from AppTheme.Current at construction, so a theme change made later is not
        /// seen by this instance.
        /// </summary>
        public AudioBookmarkListViewAdapter(Context context, AudioBookmarkListView element, ObservableCollection<IAudioBookmarkModel> items) : base(context, element, items)
        {
            _cellBackgroundColor = AppTheme.Current.PageBackgroundAlternativeColor.ToPlatform();
            _contentLabelColor = AppTheme.Current.PrimaryLabelTextColor.ToPlatform();
            _timeLabelColor = AppTheme.Current.TocTimeLabelColor.ToPlatform();
            _separatorColor = AppTheme.Current.SeparatorLineColor.ToPlatform();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left unbound, without an error.
            if (holder is not TocBookmarkListViewHolder<IAudioBookmarkModel> viewHolder)
            {
                return;
            }

            var model = Items[position];

            viewHolder.Model = model.SomeNotNull();
            // Recycled rows can carry another row's offset, so the offset is set on every bind.
            // For example, with SwipedPosition 3 and SwipeMaxWidthPx 200, row 3 is drawn at -200
            // and every other row at 0.
            viewHolder.ContentContainer.TranslationX = position == SwipedPosition ? -SwipeMaxWidthPx : 0f;
            viewHolder.ContentContainer.SetBackgroundColor(_cellBackgroundColor);

            viewHolder.TitleView.SetTextColor(_contentLabelColor);
            viewHolder.TitleView.Text = model.Title;
            viewHolder.TitleView.RequestLayout();
            viewHolder.TitleView.PostInvalidate();
            viewHolder.TitleView.Id = UiId.BookmarkNameLabel.ToAndroid();

            viewHolder.LocationInPublicationView.SetTextColor(_contentLabelColor);
            viewHolder.LocationInPublicationView.Text = model.LocationInPublication;

            viewHolder.TimestampView.Text = model.FormattedTime;
            viewHolder.TimestampView.SetTextColor(_timeLabelColor);

            viewHolder.SeparatorView.SetBackgroundColor(_separatorColor);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The inflated view is not attached to the parent, because the RecyclerView attaches
            // it. A null inflater or a null view ends in an InflateException rather than a null
            // holder.
            return LayoutInflater.From(parent.Context)
                .SomeNotNull()
                .FlatMap(li => li.Inflate(2131427358, parent, false).SomeNotNull())
                .Match(
                    v => new TocBookmarkListViewHolder<IAudioBookmarkModel>(v, ElementHandle),
                    () => throw new InflateException("Unable to create TocBookmarkListViewHolder."));
        }
    }
}

/*
 * Binds personalized publication records to dashboard item views in a RecyclerView and loads each
 * cover with Glide. OnCreateViewHolder inflates the layout and sets fixed cover flags and theme
 * colors. OnBindViewHolder fills in the record at the given position and starts the cover load,
 * and OnViewRecycled clears the holder's model. The Glide request options are built on the first
 * cover load and reused for every later load until the adapter is disposed.
 */
using System;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Java.Lang;
using Ralmetra.Controls;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Optional;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    internal class DashboardPersonalizedPublicationAdapter : RecyclerView.Adapter
    {
        private readonly DashboardPersonalizedPublicationListView _element;
        private readonly System.Collections.Generic.IEnumerable<PersonalizedPublicationDto> _items;
        private Color _primaryLabelColor;
        private Color _secondaryLabelColor;
        private Option<RequestOptions> _requestOptions;

        public DashboardPersonalizedPublicationAdapter(DashboardPersonalizedPublicationListView element, System.Collections.Generic.IEnumerable<PersonalizedPublicationDto> items)
        {
            // Both arguments are required, and a null element or items sequence throws
            // ArgumentNullException.
            _element = element ?? throw new System.ArgumentNullException(nameof(element));
            _items = items ?? throw new System.ArgumentNullException(nameof(items));

            SetThemeColors();
        }

        protected DashboardPersonalizedPublicationAdapter(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private void SetThemeColors()
        {
            _primaryLabelColor = Theme.AppTheme.Current.PrimaryLabelTextColor.ToAndroid();
            _secondaryLabelColor = Theme.AppTheme.Current.SecondaryLabelTextColor.ToAndroid();
        }

        /// <summary>
        /// Count and ElementAt take a fast path for indexed collections. For a plain enumerable,
        /// they walk the sequence on every call.
        /// </summary>
        public override int ItemCount => _items.Count();

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is DashboardPersonalizedPublicationViewHolder viewHolder)
            {
                var publication = _items.ElementAt(position);
                viewHolder.Model = publication.Some();
                // Author and title are trimmed, null becomes an empty string, and HTML entities
                // are decoded. For example, " Tom &amp; Jerry " becomes "Tom & Jerry".
                viewHolder.AuthorTextView.Text = WebUtility.HtmlDecode(publication.Author?.Trim() ?? string.Empty);
                viewHolder.TitleTextView.Text = WebUtility.HtmlDecode(publication.Title?.Trim() ?? string.Empty);
                // The two format flags are set while ShouldInvalidateOnPropertyChanged is off, and
                // it is switched back on before the cover load starts.
                viewHolder.CoverImage.ShouldInvalidateOnPropertyChanged = false;
                viewHolder.CoverImage.IsAudioFormatIconVisible = publication.IsAudiobook;
                viewHolder.CoverImage.IsEbookFormatIconVisible = publication.IsEbook;
                viewHolder.CoverImage.ShouldInvalidateOnPropertyChanged = true;
                LoadCover(viewHolder.CoverImage, publication.CoverUrl);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(2131427440, parent, false);
            var viewHolder = new DashboardPersonalizedPublicationViewHolder(view, _element);
            // A new holder starts with invalidation off. Both downloaded flags are fixed to true
            // for every item here, once, rather than per bind.
            viewHolder.CoverImage.ShouldInvalidateOnPropertyChanged = false;
            viewHolder.CoverImage.IsAudioFormatDownloaded = true;
            viewHolder.CoverImage.IsEbookFormatDownloaded = true;
            viewHolder.TitleTextView.SetTextColor(_primaryLabelColor);
            viewHolder.AuthorTextView.SetTextColor(_secondaryLabelColor);
            return viewHolder;
        }
        
        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            if (holder is DashboardPersonalizedPublicationViewHolder viewHolder)
            {
                // Recycling resets the holder's model to None before the base handler runs.
                viewHolder.Model = Option.None<PersonalizedPublicationDto>();
            }

            base.OnViewRecycled(holder);
        }

        private void LoadCover(DroidCoverImage coverImage, string coverUrl)
        {
            // A null image view means there is nothing to load into.
            if (coverImage == null)
            {
                return;
            }

            var context = coverImage.Context;

            if (context is Activity activity)
            {
                // Glide refuses to start a load for a destroyed activity, so loading is skipped
                // once the hosting activity is finishing or destroyed.
                if (activity.IsFinishing || activity.IsDestroyed)
                    return;
            }

            var resources = context.Resources;

            // The options are built only while _requestOptions is None. They set the decode size
            // from two dimension resources and use the same drawable for the placeholder and the
            // error image.
            _requestOptions.MatchNone(() =>
            {
                _requestOptions = new RequestOptions()
                    .Override(resources.GetDimensionPixelSize(2131099987), resources.GetDimensionPixelSize(2131099986))
                    .Placeholder(2131165500)
                    .Error(2131165500)
                    .Some();
            });

            _requestOptions.MatchSome(requestOptions =>
            {
                // Glide ties the request to the context's lifecycle. Loading Into a view also
                // replaces any earlier request made for that view, so a recycled cover does not
                // show an older image.
                Glide.With(context)
                    .Load(coverUrl)
                    .Apply(requestOptions)
                    .Into(coverImage);
            });
        }

        protected override void Dispose(bool disposing)
        {
            // The options are released only on a managed dispose. Resetting them to None means a
            // later LoadCover builds a fresh set.
            if (disposing)
            {
                _requestOptions.MatchSome(x => x.Dispose());
                _requestOptions = Option.None<RequestOptions>();
            }

            base.Dispose(disposing);
        }
    }
}

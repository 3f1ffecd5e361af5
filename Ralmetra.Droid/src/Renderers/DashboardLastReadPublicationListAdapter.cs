/*
 * Binds publication models from an observable collection to last-read dashboard item views in a
 * RecyclerView. OnCreateViewHolder inflates each view and gives it the theme label colors once.
 * OnBindViewHolder then sets the model, cover and text for the item at the requested position.
 * OnViewRecycled clears the cover's model so that a reused view keeps no earlier publication.
 */
using System.Collections.ObjectModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Dashboard;
using Ralmetra.Shelf.Publication;
using Optional;
using Xamarin.Forms.Platform.Android;
using Object = Java.Lang.Object;

namespace Ralmetra.Droid.Renderers
{
    internal class DashboardLastReadPublicationListAdapter : PublicationAdapterBase<DashboardLastReadViewHolder, IDashboardViewModel, DashboardLastReadPublicationHorizontalListView>
    {
        /// <summary>
        /// Both label colors are read from the current app theme once, at construction, and are
        /// reused for every view created afterwards.
        /// </summary>
        private Color _primaryLabelColor;
        private Color _secondaryLabelColor;
        
        public DashboardLastReadPublicationListAdapter(DashboardLastReadPublicationHorizontalListView element, ObservableCollection<IPublicationModel> items)
            : base(element, items)
        {
            SetThemeColors();
        }

        protected DashboardLastReadPublicationListAdapter(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            // The Java-handle constructor also loads the colors, so views created through it are
            // colored too.
            SetThemeColors();
        }

        private void SetThemeColors()
        {
            _primaryLabelColor = Theme.AppTheme.Current.PrimaryLabelTextColor.ToAndroid();
            _secondaryLabelColor = Theme.AppTheme.Current.SecondaryLabelTextColor.ToAndroid();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base bind runs first, and the holder-specific fields are set after it.
            base.OnBindViewHolder(holder, position);
            if (holder is DashboardLastReadViewHolder viewHolder)
            {
                var publication = Items[position];
                viewHolder.Model = publication;
                // The cover gets the model wrapped in Some. OnViewRecycled resets it to None.
                viewHolder.PublicationCoverView.PublicationModel = publication.Some();
                viewHolder.AuthorTextView.Text = publication.Author;
                viewHolder.TitleTextView.Text = publication.Title;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(2131427449, parent, false);
            var viewHolder = new DashboardLastReadViewHolder(view, ElementHandle);
            // Text colors are set only at creation, because they do not change per item.
            viewHolder.TitleTextView.SetTextColor(_primaryLabelColor);
            viewHolder.AuthorTextView.SetTextColor(_secondaryLabelColor);
            return viewHolder;
        }
        
        public override void OnViewRecycled(Object holder)
        {
            base.OnViewRecycled(holder);

            if (holder is DashboardLastReadViewHolder viewHolder)
            {
                // Setting None detaches the cover from the publication it last displayed.
                viewHolder.PublicationCoverView.PublicationModel = Option.None<IPublicationModel>();
            }
        }
    }
}

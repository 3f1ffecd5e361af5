/*
 * Renders the bookshelf's publication list on Android and replaces the adapter when the items
 * source is updated or ShowOnlyEmptyTemplate changes. Only an ObservableCollection of Kindle
 * publication models produces an adapter; any other source clears it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using Android.Content;

using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.KindleBookshelfPublicationList;
using Ralmetra.Shelf.Kindle.Publication;

using Optional;

using Xamarin.Forms.Platform.Android;
using static Ralmetra.Core.Utils.Client.Extensions.OptionExtensions;

namespace Ralmetra.Droid.Renderers.KindleBookshelfPublicationList
{
    public class KindleBookshelfPublicationListViewRenderer : PublicationListViewRenderer<KindleBookshelfPublicationListAdapter>
    {
        #region Construction

        public KindleBookshelfPublicationListViewRenderer(Context context) : base(context)
        {
        }

        #endregion


        #region PublicationListViewRenderer member

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A new adapter makes every row be recreated with the view type that matches the new
            // setting.
            if (e.PropertyName == nameof(Element.ShowOnlyEmptyTemplate))
                UpdateItemsSource();
        }

        protected override void UpdateItemsSource()
        {
            if (Element.ItemsSource is ObservableCollection<IKindlePublicationModel> items)
            {
                var adapter = new KindleBookshelfPublicationListAdapter(Element, items);
                SetAdapter(adapter.Some());
            }
            else
            {
                SetAdapter(Option.None<KindleBookshelfPublicationListAdapter>());
            }
        }

        #endregion
    }
}

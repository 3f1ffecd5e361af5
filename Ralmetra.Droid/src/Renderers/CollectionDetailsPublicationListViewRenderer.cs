/*
 * Renders the collection-details publication list on Android, building a new adapter each time the
 * items source is updated.
 */
using System.Collections.ObjectModel;
using Ralmetra.Extensions;
using Ralmetra.Shelf.Publication;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Context = Android.Content.Context;

namespace Ralmetra.Droid.Renderers
{
    public class
        CollectionDetailsPublicationListViewRenderer : PublicationListViewRenderer<CollectionDetailsPublicationListAdapter
        >
    {
        public CollectionDetailsPublicationListViewRenderer(Context context) : base(context)
        {
        }

        protected override void UpdateItemsSource()
        {
            // An ObservableCollection of publication models gets a new adapter bound to it. Any
            // other source, null included, sets None instead.
            if (Element.ItemsSource is ObservableCollection<IPublicationModel> items)
            {
                SetAdapter(new CollectionDetailsPublicationListAdapter(Element, items).Some());
            }
            else
            {
                SetAdapter(Option.None<CollectionDetailsPublicationListAdapter>());
            }
        }
    }
}

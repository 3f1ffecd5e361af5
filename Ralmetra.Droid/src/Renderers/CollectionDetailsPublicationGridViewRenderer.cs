/*
 * Renders the collection-details publication grid on Android, building a new adapter each time the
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
        CollectionDetailsPublicationGridViewRenderer : PublicationGridViewRenderer<CollectionDetailsPublicationGridAdapter
        >
    {
        public CollectionDetailsPublicationGridViewRenderer(Context context) : base(context)
        {
        }

        protected override void UpdateItemsSource()
        {
            // Only an ObservableCollection of publication models gets a new adapter. Any other
            // source, null included, sets None before the base update runs.
            if (Element.ItemsSource is ObservableCollection<IPublicationModel> items)
            {
                SetAdapter(new CollectionDetailsPublicationGridAdapter(Element, items).Some());
            }
            else
            {
                SetAdapter(Option.None<CollectionDetailsPublicationGridAdapter>());
            }

            base.UpdateItemsSource();
        }
    }
}

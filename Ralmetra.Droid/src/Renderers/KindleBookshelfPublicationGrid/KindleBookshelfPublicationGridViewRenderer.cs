/*
 * Renders the bookshelf's publication grid on Android and rebuilds the adapter when the items
 * source or the empty-template settings change. A new adapter is created only when ItemsSource is
 * an ObservableCollection of Kindle publication models; any other source clears the adapter. The
 * base UpdateItemsSource runs after the adapter is set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using Android.Content;

using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.KindleBookshelfPublicationGrid;
using Ralmetra.Shelf.Kindle.Publication;

using Optional;

using Xamarin.Forms.Platform.Android;
using static Ralmetra.Core.Utils.Client.Extensions.OptionExtensions;

namespace Ralmetra.Droid.Renderers.KindleBookshelfPublicationGrid
{
    public class KindleBookshelfPublicationGridViewRenderer : PublicationGridViewRenderer<KindleBookshelfPublicationGridAdapter>
    {
        #region Construction

        public KindleBookshelfPublicationGridViewRenderer(Context context) : base(context)
        {
        }

        #endregion


        #region PublicationListViewRenderer member

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A fresh adapter makes the grid recreate every cell, so switching between the empty
            // cell and publication cells takes effect.
            if (e.PropertyName is nameof(Element.ShowOnlyEmptyTemplate) or nameof(Element.EmptyViewCommand))
                UpdateItemsSource();
        }

        protected override void UpdateItemsSource()
        {
            if (Element.ItemsSource is ObservableCollection<IKindlePublicationModel> items)
            {
                var adapter = new KindleBookshelfPublicationGridAdapter(Element, items);
                SetAdapter(adapter.Some());
            }
            else
            {
                SetAdapter(Option.None<KindleBookshelfPublicationGridAdapter>());
            }

            base.UpdateItemsSource();
        }

        #endregion
    }
}

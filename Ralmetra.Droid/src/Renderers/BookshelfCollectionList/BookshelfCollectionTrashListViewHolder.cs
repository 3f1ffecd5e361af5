/*
 * Connects the trash row in the bookshelf list so that tapping its button runs the view model's
 * NavigateToTrashCommand with a null parameter.
 */
using System;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Shelf;

namespace Ralmetra.Droid.Renderers.BookshelfCollectionList
{
    internal class BookshelfCollectionTrashListViewHolder : CollectionTrashViewHolder<IBookshelfViewModel, FastListView>
    {
        public BookshelfCollectionTrashListViewHolder(View itemView, FastListView element) : base(itemView, element)
        {
            // A root view that is not a ViewGroup gets no handler, and a tap does nothing when
            // there is no view model or command.
            if (itemView is ViewGroup view)
            {
                NavigateToTrashButton.Click += (s, e) => { ViewModel?.NavigateToTrashCommand?.Execute(null); };
            }
        }

        protected BookshelfCollectionTrashListViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }
    }
}

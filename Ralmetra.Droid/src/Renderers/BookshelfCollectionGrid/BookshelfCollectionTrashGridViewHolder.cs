/*
 * Connects the trash cell in the bookshelf grid so that tapping its button runs the view model's
 * NavigateToTrashCommand with a null parameter.
 */
using System;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Shelf;

namespace Ralmetra.Droid.Renderers.BookshelfCollectionGrid
{
    internal class BookshelfCollectionTrashGridViewHolder : CollectionTrashViewHolder<IBookshelfViewModel, FastGridView>
    {
        public BookshelfCollectionTrashGridViewHolder(View itemView, FastGridView element) : base(itemView, element)
        {
            // The handler is attached only when the root view is a ViewGroup, and a tap does
            // nothing when there is no view model or command.
            if (itemView is ViewGroup view)
            {
                NavigateToTrashButton.Click += (s, e) => { ViewModel?.NavigateToTrashCommand?.Execute(null); };
            }
        }

        protected BookshelfCollectionTrashGridViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }
    }
}

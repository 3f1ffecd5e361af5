/*
 * Connects a collection cell in the bookshelf grid to the view model. The options button and the
 * effect's optional action both run ShowCollectionOptionsCommand with this cell's model, the
 * effect with haptic feedback. The effect's other action runs CollectionSelectedCommand when one
 * is set.
 */
using System;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Extensions;
using Ralmetra.Shelf;
using Optional;

namespace Ralmetra.Droid.Renderers.BookshelfCollectionGrid
{
    internal class BookshelfCollectionGridViewHolder : CollectionViewHolderBase<IBookshelfViewModel, FastGridView>
    {
        public BookshelfCollectionGridViewHolder(View itemView, FastGridView element) : base(itemView, element)
        {
            // A root view that is not a ViewGroup gets no handlers and no effect.
            if (!(itemView is ViewGroup view))
            {
                return;
            }

            OptionsButton.Click += (s, e) =>
            {
                ViewModel?.ShowCollectionOptionsCommand?.Execute(Model);
            };

            var longPressedEffect = new DroidLongPressedEffect(view,
                Option.Some(WithViewModel((vm) =>
                {
                    vm.ShowCollectionOptionsCommand.ExecuteWithHapticFeedback(Model);
                })),
                WithViewModel((vm) =>
                {
                    vm.CollectionSelectedCommand.SomeNotNull().MatchSome(c => c.Execute(Model));
                })
            );
            longPressedEffect.Attach();
        }

        protected BookshelfCollectionGridViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }
    }
}

/*
 * Connects a collection row in the bookshelf list the same way as the grid cell: the options
 * button and the effect's optional action open collection options, and the effect's other action
 * selects the collection. Each goes through the view model with this row's model, and the row also
 * gets its separator color from the theme.
 */
using Android.Views;
using Android.Runtime;
using System;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Extensions;
using Ralmetra.Shelf;
using Xamarin.Forms.Platform.Android;
using Ralmetra.Theme;

namespace Ralmetra.Droid.Renderers.BookshelfCollectionList
{
    internal class BookshelfCollectionListViewHolder : CollectionViewHolderBase<IBookshelfViewModel, FastListView>
    {
        public BookshelfCollectionListViewHolder(View itemView, FastListView element) : base(itemView, element)
        {
            if (!(itemView is ViewGroup view))
            {
                return;
            }

            var separatorLineView = view.FindViewById<View>(Resource.Id.separatorLineView);
            // The separator color is read from the current theme once, when the holder is created,
            // so a reused holder keeps that color when it is bound again.
            separatorLineView.SetBackgroundColor(AppTheme.Current.SeparatorLineColor.ToAndroid());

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

        protected BookshelfCollectionListViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }
    }
}

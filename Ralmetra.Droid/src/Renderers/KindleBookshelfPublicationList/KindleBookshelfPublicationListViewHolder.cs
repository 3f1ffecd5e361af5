/*
 * Represents a list row for one Kindle publication on the bookshelf and adds tap handling to the
 * shared list row base. A long-press effect with no long-press action is attached to the row. Its
 * tap-up handler runs the view model's publication-tapped command with the row's publication
 * model.
 */
using System;
using Android.Runtime;
using Android.Views;
using System.Windows.Input;

using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle.Publication;

using Optional;

using static Ralmetra.Core.Utils.Client.Extensions.DisposableExtensions;
using static Ralmetra.Core.Utils.Client.Extensions.OptionExtensions;
using static Optional.Unsafe.OptionUnsafeExtensions;

namespace Ralmetra.Droid.Renderers.KindleBookshelfPublicationList
{
    public class KindleBookshelfPublicationListViewHolder : KindlePublicationListViewHolderBase<IBookshelfViewModel>
    {
        #region Construction

        public KindleBookshelfPublicationListViewHolder(View itemView, FastListView element)
            : base(itemView, element)
        {
            // Item views that are not a ViewGroup get no tap handling.
            if (!(itemView is ViewGroup viewGroup))
                return;

            var longPressedEffect = new DroidLongPressedEffect(viewGroup, longPressAction: Option.None<Action>(), HandleTapUpAction);
            longPressedEffect.Attach();
        }

        protected KindleBookshelfPublicationListViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion


        #region Private methods

        void HandleTapUpAction()
        {
            // SomeNotNull drops a null command, so a tap does nothing when the view model or its
            // command is missing.
            ViewModel.FlatMap(viewModel => viewModel.PublicationTappedCommand.SomeNotNull()).Merge(Model)
                .MatchSome(x =>
                {
                    (ICommand _touchUpInsideCommand, IKindlePublicationModel model) = x;
                    _touchUpInsideCommand.Execute(model);

                });
        }

        #endregion
    }
}

/*
 * Represents a grid cell for one Kindle publication on the bookshelf. The constructor
 * bottom-aligns the cover with a fixed top margin and the shared grid cover width. It gives the
 * cover's state button the view model's publication-tapped command. It also attaches a long-press
 * effect with no long-press action, whose tap-up runs that same command with the cell's
 * publication model.
 */
using System;
using Android.Runtime;
using Android.Views;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.Effects;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle.Publication;
using Optional;

using Xamarin.Forms;

using static Ralmetra.Core.Utils.Client.Extensions.DisposableExtensions;
using static Ralmetra.Core.Utils.Client.Extensions.OptionExtensions;
using static Optional.Unsafe.OptionUnsafeExtensions;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.KindleBookshelfPublicationGrid
{
    public class KindleBookshelfPublicationGridViewHolder : KindlePublicationGridViewHolderBase<IBookshelfViewModel>
    {
        /// <summary>
        /// Top cover margin, passed as a Xamarin.Forms Thickness.
        /// </summary>
        const int CoverTopMargin = 15;

        #region Construction

        public KindleBookshelfPublicationGridViewHolder(View itemView, FastGridView element)
            : base(itemView, element)
        {
            // Item views that are not a ViewGroup get no cover setup and no tap handling.
            if (!(itemView is ViewGroup viewGroup))
                return;

            PublicationCoverView.SetCoverVerticalOptions(LayoutOptions.End);
            PublicationCoverView.SetCoverMargin(new Thickness(0d, CoverTopMargin, 0d, 0d));
            PublicationCoverView.SetCoverWidth(LayoutInfo.Instance.GridCoverWidth);

            // ValueOrFailure throws if no bookshelf view model is available when the cell is
            // created.
            PublicationCoverView.SetStateButtonCommand(ViewModel.Map(x => x.PublicationTappedCommand).ValueOrFailure());

            var longPressedEffect = new DroidLongPressedEffect(viewGroup, longPressAction: Option.None<Action>(), HandleTapUpAction);
            longPressedEffect.Attach();
        }

        protected KindleBookshelfPublicationGridViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion


        #region Private methods

        void HandleTapUpAction()
        {
            // The command is paired with the cell's model; SomeNotNull drops a null command, and
            // in that case the tap does nothing.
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

/*
 * Grid view holder that looks up the cover view inside its item layout and forwards each property
 * change of the bound publication to it.
 */
using System.ComponentModel;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Shelf;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Renderers
{
    public class KindlePublicationGridViewHolderBase<TVm> : KindlePublicationViewHolderBase<TVm, FastGridView>
        where TVm : class, IBookshelfViewModel
    {
        protected KindlePublicationGridViewHolderBase(View itemView, FastGridView element) : base(itemView, element)
        {
            if (itemView is ViewGroup viewGroup)
            {
                // ValueOrFailure throws when the layout has no coverView, so a missing view fails
                // when the holder is built rather than at bind time.
                PublicationCoverView = viewGroup.FindViewById<DroidKindlePublicationCoverView>(Resource.Id.coverView).SomeNotNull().ValueOrFailure();
            }
        }
        
        protected KindlePublicationGridViewHolderBase(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        
        public DroidKindlePublicationCoverView PublicationCoverView { get; }

        /// <summary>
        /// Called through the subscription that the base class sets up in its Model setter.
        /// </summary>
        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            => PublicationCoverView.OnModelPropertyChanged(e);
    }
}

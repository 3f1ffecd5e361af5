/*
 * Grid view holder that finds the publication cover view in its item layout and forwards both the
 * model's and the publication's property changes to it. The cover view is looked up only when
 * itemView is a ViewGroup; the JNI constructor does not set it.
 */
using System.ComponentModel;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Droid.Controls;
using Ralmetra.Shelf;

namespace Ralmetra.Droid.Renderers {
    public abstract class PublicationGridViewHolderBase<TVm> : PublicationViewHolderBase<TVm, FastGridView>
        where TVm : IPublicationListViewModel {
        public DroidPublicationCoverView PublicationCoverView { get; }

        protected PublicationGridViewHolderBase(View itemView, FastGridView element) : base(itemView, element) {
            if(itemView is ViewGroup viewGroup) {
                PublicationCoverView = viewGroup.FindViewById<DroidPublicationCoverView>(Resource.Id.publication_cover);
            }
        }

        protected PublicationGridViewHolderBase(nint javaReference, JniHandleOwnership transfer) : base(javaReference,
         transfer) { }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            PublicationCoverView.OnModelPropertyChanged(sender, e);
        }

        protected override void OnModelPublicationPropertyChanged(object sender, PropertyChangedEventArgs e) {
            PublicationCoverView.OnModelPublicationPropertyChanged(sender, e);
        }
    }
}

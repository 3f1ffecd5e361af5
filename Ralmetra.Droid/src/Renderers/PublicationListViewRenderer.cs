/*
 * Abstract publication list renderer. It sets up the RecyclerView that the base renderer creates
 * inside its SwipeRefreshLayout as a vertical linear list with no item animator, a fixed size and
 * only a vertical scroll bar.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.Renderers {
    public abstract class PublicationListViewRenderer<TAdapter> :
        FastListViewRenderer<Ralmetra.Controls.FastListView, TAdapter>
        where TAdapter : RecyclerView.Adapter {
        protected PublicationListViewRenderer(Context context) : base(context) { }

        protected override AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout CreateNativeControl() {
            var swipeRefreshLayout = base.CreateNativeControl();
            
            // With no item animator, the full refreshes from the adapter redraw rows without
            // change animations.
            RecyclerView.SetItemAnimator(null);
            RecyclerView.HasFixedSize = true;
            RecyclerView.HorizontalScrollBarEnabled = false;
            RecyclerView.VerticalScrollBarEnabled = true;
            var layoutManager = new LinearLayoutManager(Context);
            RecyclerView.SetLayoutManager(layoutManager);

            return swipeRefreshLayout;
        }
    }
}

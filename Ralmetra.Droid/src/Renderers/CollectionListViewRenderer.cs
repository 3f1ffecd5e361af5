/*
 * Once the base renderer has built the SwipeRefreshLayout, this finishes setting up its
 * RecyclerView as a vertical list with no animations and returns that refresh layout unchanged.
 */
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Ralmetra.Controls;

namespace Ralmetra.Droid.Renderers
{
    using global::Android.Content;
    

    public abstract class CollectionListViewRenderer<TAdapter> : FastListViewRenderer<FastListView, TAdapter>
        where TAdapter : RecyclerView.Adapter
    {
        protected CollectionListViewRenderer(Context context)
            : base(context)
        {
        }

        protected override SwipeRefreshLayout CreateNativeControl()
        {
            var swipeRefreshLayout = base.CreateNativeControl();

            // Tells SeparatorDecoration to draw no separator under the last item.
            RecyclerView.HasFooter = true;

            // No item animator, so items appear and change without animation.
            RecyclerView.SetItemAnimator(null);
            // Tells RecyclerView that adapter changes never resize the list view itself, so it can
            // skip a full relayout on each change.
            RecyclerView.HasFixedSize = true;
            RecyclerView.HorizontalScrollBarEnabled = false;
            RecyclerView.VerticalScrollBarEnabled = true;

            // The default constructor gives a vertical single-column list.
            var layoutManager = new LinearLayoutManager(Context);
            
            RecyclerView.SetLayoutManager(layoutManager);

            return swipeRefreshLayout;
        }

    }
}

using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.Controls
{
    /// <summary>
    /// The snapping of a list on an e-ink screen: when the list comes to rest, its first visible item
    /// is put at the start edge at once, with no animated settling (which such a screen smears).
    /// </summary>
    public class EinkSnapHelper : SnapHelper
    {
        private readonly SnapOnIdle _snapOnIdle = new SnapOnIdle();

        public override void AttachToRecyclerView(RecyclerView recyclerView)
        {
            AttachedRecyclerView?.RemoveOnScrollListener(_snapOnIdle);
            base.AttachToRecyclerView(recyclerView);
            recyclerView?.AddOnScrollListener(_snapOnIdle);
        }

        private sealed class SnapOnIdle : RecyclerView.OnScrollListener
        {
            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                if (newState != RecyclerView.ScrollStateIdle || recyclerView.GetLayoutManager() is not LinearLayoutManager layoutManager)
                {
                    return;
                }

                var first = layoutManager.FindFirstVisibleItemPosition();
                if (first >= 0)
                {
                    layoutManager.ScrollToPositionWithOffset(first, 0);
                }
            }
        }
    }
}

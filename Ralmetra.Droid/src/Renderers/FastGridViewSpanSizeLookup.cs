/*
 * Gives grid span sizes: view type 0 fills one column and any other type the full span count, e.g.
 * with 3 columns a non-zero type spans all 3.
 */
using AndroidX.RecyclerView.Widget;

namespace Ralmetra.Droid.Renderers
{
    public class FastGridViewSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private readonly RecyclerView.Adapter _adapter;
        private readonly int _spanCount;

        public FastGridViewSpanSizeLookup(RecyclerView.Adapter adapter, int spanCount)
        {
            _adapter = adapter;
            _spanCount = spanCount;
        }
        
        public override int GetSpanSize(int position)
        {
            return _adapter.GetItemViewType(position) != 0 ? _spanCount : 1;
        }
    }
}

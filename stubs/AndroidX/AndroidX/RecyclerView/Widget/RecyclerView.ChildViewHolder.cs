// Stand-in for AndroidX's RecyclerView (more members): the view holder a shown row's view belongs to.
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
	public partial class RecyclerView
	{
		public ViewHolder GetChildViewHolder(View child) => (child?.LayoutParameters as LayoutParams)?.ViewHolder;
	}
}

// Stand-in for the Support Library's RecyclerView members under their older names (the older app's adapters):
// a holder's AdapterPosition and an adapter's item-inserted notice (the list binds its items again).
namespace AndroidX.RecyclerView.Widget
{
	public partial class RecyclerView
	{
		public abstract partial class Adapter
		{
			public void NotifyItemInserted(int position) => NotifyDataSetChanged();
		}

		public abstract partial class ViewHolder
		{
			public int AdapterPosition => BindingAdapterPosition;
		}
	}
}

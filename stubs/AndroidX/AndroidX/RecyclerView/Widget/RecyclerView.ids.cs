// Stand-in for Xamarin.AndroidX.RecyclerView's item ids: an adapter may give each position a stable id
// (NoId where it gives none); HasStableIds says whether the ids are to be trusted.
namespace AndroidX.RecyclerView.Widget
{
	public partial class RecyclerView
	{
		public const long NoId = -1;

		public abstract partial class Adapter
		{
			public bool HasStableIds { get; set; }

			public virtual long GetItemId(int position) => NoId;
		}
	}
}

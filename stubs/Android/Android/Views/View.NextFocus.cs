// Stand-in for Mono.Android's Android.Views.View: the ids of the views that keyboard focus moves
// to from this one.
namespace Android.Views
{
	public partial class View
	{
		public int NextFocusDownId { get; set; } = -1;

		public int NextFocusForwardId { get; set; } = -1;

		public int NextFocusLeftId { get; set; } = -1;

		public int NextFocusRightId { get; set; } = -1;

		public int NextFocusUpId { get; set; } = -1;
	}
}

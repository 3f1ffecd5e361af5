// Stand-in for Mono.Android's Android.Views.View: the ids of the views that keyboard focus moves
// to from this one.
namespace Android.Views
{
	public partial class View
	{
		public int NextFocusDownId { get; set; } = NoId;

		public int NextFocusForwardId { get; set; } = NoId;

		public int NextFocusLeftId { get; set; } = NoId;

		public int NextFocusRightId { get; set; } = NoId;

		public int NextFocusUpId { get; set; } = NoId;
	}
}

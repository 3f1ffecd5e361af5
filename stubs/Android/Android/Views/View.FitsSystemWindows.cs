// Stand-in for Mono.Android's Android.Views.View: whether the view keeps clear of the system bars.
namespace Android.Views
{
	public partial class View
	{
		public bool FitsSystemWindows { get; set; }

		public void SetFitsSystemWindows(bool fitSystemWindows) => FitsSystemWindows = fitSystemWindows;
	}
}

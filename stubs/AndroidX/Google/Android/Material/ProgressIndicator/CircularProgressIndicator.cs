// Stand-in for Xamarin.Google.Android.Material's CircularProgressIndicator: a progress bar with a size.
using Android.Content;

namespace Google.Android.Material.ProgressIndicator
{
	public partial class CircularProgressIndicator : global::Android.Widget.ProgressBar
	{
		public CircularProgressIndicator(Context context) : base(context) { }

		public int IndicatorSize { get; set; }
	}
}

// Stand-in for Xamarin.Google.Android.Material's Google.Android.Material.Card.MaterialCardView (the head
// imports the namespace only).
using Android.Content;

namespace Google.Android.Material.Card
{
	public partial class MaterialCardView : global::Android.Widget.FrameLayout
	{
		public MaterialCardView(Context context) : base(context) { }
	}
}

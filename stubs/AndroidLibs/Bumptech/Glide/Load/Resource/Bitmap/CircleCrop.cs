// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Load.Resource.Bitmap namespace (CircleCrop): the
// head imports the namespace; circle crops are asked for through RequestOptions.CircleCropTransform.
namespace Bumptech.Glide.Load.Resource.Bitmap
{
	public partial class CircleCrop : Java.Lang.Object
	{
	}
}

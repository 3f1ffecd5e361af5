// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Glide: the entry that gives a request manager for
// a context or a view.
using Android.Content;
using Android.Views;

namespace Bumptech.Glide
{
	public partial class Glide : Java.Lang.Object
	{
		public static RequestManager With(Context context) => new RequestManager(context);

		public static RequestManager With(View view) => new RequestManager(view.Context);
	}
}

// Part of the Xamarin.Android.Glide stand-in for Bumptech.Glide.RequestBuilder: Override, the size asked for (kept, not applied).
using Bumptech.Glide.Request;

namespace Bumptech.Glide
{
	public partial class RequestBuilder
	{
		public RequestBuilder Override(int size) => Apply(new RequestOptions().Override(size));
	}
}

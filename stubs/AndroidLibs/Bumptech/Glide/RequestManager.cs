// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.RequestManager: starts image loads with its
// default options.
using Android.Content;
using Bumptech.Glide.Request;

namespace Bumptech.Glide
{
	public partial class RequestManager : Java.Lang.Object
	{
		readonly Context _context;
		RequestOptions _defaultOptions = new RequestOptions();

		internal RequestManager(Context context)
		{
			_context = context;
		}

		public RequestManager ApplyDefaultRequestOptions(RequestOptions requestOptions)
		{
			_defaultOptions = _defaultOptions.Merge(requestOptions);
			return this;
		}

		public RequestBuilder AsBitmap() => new RequestBuilder(_context, _defaultOptions, true);

		public RequestBuilder Load(int resourceId) => new RequestBuilder(_context, _defaultOptions, false).Load(resourceId);

		public RequestBuilder Load(string path) => new RequestBuilder(_context, _defaultOptions, false).Load(path);
	}
}

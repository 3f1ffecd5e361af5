// Stand-in for Square.Picasso's Picasso (the image loader, bound for Xamarin.Android): one loader
// per application context; Load starts a request for an image by URL or file path.
using Android.Content;

namespace Square.Picasso
{
	public class Picasso : Java.Lang.Object
	{
		static Picasso _singleton;
		static readonly object Sync = new object();

		readonly Context _context;

		Picasso(Context context)
		{
			_context = context;
		}

		public static Picasso With(Context context)
		{
			lock (Sync)
			{
				return _singleton ??= new Picasso(context.ApplicationContext ?? context);
			}
		}

		public RequestCreator Load(string path) => new RequestCreator(_context, path);
	}
}

// Stand-in for Square.Picasso's Picasso (the image loader, bound for Xamarin.Android): one loader
// per application context; Load starts a request for an image by URL or file path. It remembers the
// request last started into each image view, so CancelRequest keeps an older one from landing there,
// and the tags paused (a paused tag's loads still run at once here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;

namespace Square.Picasso
{
	public partial class Picasso : Java.Lang.Object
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

		readonly ConditionalWeakTable<Android.Widget.ImageView, RequestCreator> _requests = new ConditionalWeakTable<Android.Widget.ImageView, RequestCreator>();
		readonly HashSet<Java.Lang.Object> _pausedTags = new HashSet<Java.Lang.Object>();

		public RequestCreator Load(string path) => new RequestCreator(_context, path, this);

		internal void Track(Android.Widget.ImageView view, RequestCreator request) => _requests.AddOrUpdate(view, request);

		internal bool IsCurrent(Android.Widget.ImageView view, RequestCreator request) => _requests.TryGetValue(view, out var current) && current == request;

		public void CancelRequest(Android.Widget.ImageView view) => _requests.Remove(view);

		public bool IsPaused(Java.Lang.Object tag) => _pausedTags.Contains(tag);

		public void PauseTag(Java.Lang.Object tag) => _pausedTags.Add(tag);

		public void ResumeTag(Java.Lang.Object tag) => _pausedTags.Remove(tag);

		public enum LoadedFrom
		{
			Memory,
			Disk,
			Network,
		}

		public enum Priority
		{
			Low,
			Normal,
			High,
		}
	}
}

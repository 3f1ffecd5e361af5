// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.RequestBuilder: loads an image from a drawable
// resource, a file path, a file/content uri, bytes, or (over .NET's HttpClient) an http(s) URL, and sets
// it on an image view or hands it to a target. A view gets the placeholder until the image is there and
// the error image when it cannot be had. Sizes and transformations are kept, not applied.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;

namespace Bumptech.Glide
{
	public partial class RequestBuilder : Java.Lang.Object
	{
		static readonly HttpClient Http = new HttpClient();

		readonly Context _context;
		readonly bool _asBitmap;
		RequestOptions _options;
		object _model;

		internal RequestBuilder(Context context, RequestOptions options, bool asBitmap)
		{
			_context = context;
			_options = options;
			_asBitmap = asBitmap;
		}

		public Priority Priority { get; private set; } = Priority.Normal;

		public RequestBuilder Load(int resourceId) => Model(resourceId);

		public RequestBuilder Load(string path) => Model(path);

		public RequestBuilder Load(byte[] bytes) => Model(bytes);

		RequestBuilder Model(object model)
		{
			_model = model;
			return this;
		}

		public RequestBuilder SetPriority(Priority priority)
		{
			Priority = priority;
			return this;
		}

		public RequestBuilder Apply(RequestOptions requestOptions)
		{
			_options = _options.Merge(requestOptions);
			return this;
		}

		public void Into(ImageView view)
		{
			if (_options.PlaceholderId != 0)
			{
				view.SetImageResource(_options.PlaceholderId);
			}

			Run(
				image => image.Match(view.SetImageBitmap, view.SetImageResource),
				() => SetError(view));
		}

		public T Into<T>(T target) where T : ITarget
		{
			Run(
				image => target.OnResourceReady(image.Bitmap ?? ResourceBitmap(image.ResourceId), null),
				() => target.OnLoadFailed(_options.ErrorId == 0 ? null : new BitmapDrawable(ResourceBitmap(_options.ErrorId))));
			return target;
		}

		/// <summary>A load whose result Get waits for (off the main thread, as the app calls it).</summary>
		public IFutureTarget Submit(int width, int height) => new FutureTarget(LoadAsync());

		Bitmap ResourceBitmap(int resourceId) => BitmapFactory.DecodeResource(_context.Resources, resourceId);

		void SetError(ImageView view)
		{
			if (_options.ErrorId != 0)
			{
				view.SetImageResource(_options.ErrorId);
			}
		}

		void Run(Action<Image> onReady, Action onFailed)
		{
			var load = LoadAsync();
			if (load.IsCompleted)
			{
				Finish(load, onReady, onFailed);
			}
			else
			{
				load.ContinueWith(done => Finish(done, onReady, onFailed), TaskScheduler.Default);
			}
		}

		static void Finish(Task<Image> load, Action<Image> onReady, Action onFailed)
		{
			if (load.Status == TaskStatus.RanToCompletion && load.Result != null)
			{
				onReady(load.Result);
			}
			else
			{
				onFailed();
			}
		}

		async Task<Image> LoadAsync()
		{
			try
			{
				switch (_model)
				{
					case int resourceId when resourceId != 0:
						return _asBitmap ? new Image(ResourceBitmap(resourceId)) : new Image(resourceId);
					case byte[] bytes:
						return new Image(BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));
					case string url when url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
						|| url.StartsWith("https://", StringComparison.OrdinalIgnoreCase):
						var downloaded = await Http.GetByteArrayAsync(url).ConfigureAwait(false);
						return new Image(BitmapFactory.DecodeByteArray(downloaded, 0, downloaded.Length));
					case string uri when uri.Contains("://"):
						using (var stream = _context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(uri)))
						{
							return stream == null ? null : new Image(BitmapFactory.DecodeStream(stream));
						}
					case string path when File.Exists(path):
						return new Image(BitmapFactory.DecodeFile(path));
					default:
						return null;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>A loaded image: a bitmap, or (for a drawable resource not asked as a bitmap) the resource's id.</summary>
		sealed class Image
		{
			public Image(Bitmap bitmap) { Bitmap = bitmap; }
			public Image(int resourceId) { ResourceId = resourceId; }

			public Bitmap Bitmap { get; }
			public int ResourceId { get; }

			public void Match(Action<Bitmap> onBitmap, Action<int> onResource)
			{
				if (Bitmap != null)
				{
					onBitmap(Bitmap);
				}
				else
				{
					onResource(ResourceId);
				}
			}
		}

		sealed class FutureTarget : Java.Lang.Object, IFutureTarget
		{
			readonly Task<Image> _load;

			public FutureTarget(Task<Image> load)
			{
				_load = load;
			}

			public Java.Lang.Object Get()
			{
				return _load.GetAwaiter().GetResult()?.Bitmap;
			}
		}
	}
}

// Stand-in for Square.Picasso's RequestCreator: Get loads the image at once (an http(s) URL over
// .NET's HttpClient, a content/file uri through the content resolver, or a file path) and decodes
// it, then runs the request's transformations; a failed load throws Java.IO.IOException, as
// Picasso's Get does. Into loads the same way (at once, not in the background) into an image view
// (the placeholder's resource first, the error's on failure) or a target. The bitmap config, size,
// fit, priority and scale-down asked for are kept, not applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Android.Content;
using Android.Graphics;

namespace Square.Picasso
{
	public partial class RequestCreator : Java.Lang.Object
	{
		static readonly HttpClient Http = new HttpClient();

		readonly Context _context;
		readonly string _path;

		readonly List<ITransformation> _transformations = new List<ITransformation>();
		readonly Picasso _picasso;

		internal RequestCreator(Context context, string path, Picasso picasso = null)
		{
			_context = context;
			_path = path;
			_picasso = picasso;
		}

		public int PlaceholderResId { get; private set; }

		public int ErrorResId { get; private set; }

		public bool Fitted { get; private set; }

		public Picasso.Priority RequestPriority { get; private set; }

		public Java.Lang.Object RequestTag { get; private set; }

		public RequestCreator Placeholder(int placeholderResId)
		{
			PlaceholderResId = placeholderResId;
			return this;
		}

		public RequestCreator Error(int errorResId)
		{
			ErrorResId = errorResId;
			return this;
		}

		public RequestCreator Fit()
		{
			Fitted = true;
			return this;
		}

		public RequestCreator Priority(Picasso.Priority priority)
		{
			RequestPriority = priority;
			return this;
		}

		public RequestCreator Tag(Java.Lang.Object tag)
		{
			RequestTag = tag;
			return this;
		}

		public RequestCreator Transform(ITransformation transformation)
		{
			_transformations.Add(transformation ?? throw new ArgumentNullException(nameof(transformation)));
			return this;
		}

		/// <summary>Shows the placeholder, then the loaded (and transformed) image, or the error resource when it fails.</summary>
		public void Into(Android.Widget.ImageView target)
		{
			if (PlaceholderResId != 0)
			{
				target.SetImageResource(PlaceholderResId);
			}
			_picasso?.Track(target, this);
			Bitmap bitmap;
			try
			{
				bitmap = Get();
			}
			catch (Java.IO.IOException)
			{
				if (ErrorResId != 0)
				{
					target.SetImageResource(ErrorResId);
				}
				return;
			}
			if (_picasso != null && !_picasso.IsCurrent(target, this))
			{
				return;
			}
			target.SetImageBitmap(bitmap);
		}

		/// <summary>Tells the target the load is starting, then hands it the bitmap or the failure.</summary>
		public void Into(ITarget target)
		{
			target.OnPrepareLoad(null);
			Bitmap bitmap;
			try
			{
				bitmap = Get();
			}
			catch (Java.IO.IOException)
			{
				target.OnBitmapFailed(null);
				return;
			}
			target.OnBitmapLoaded(bitmap, Picasso.LoadedFrom.Network);
		}

		public Bitmap.Config BitmapConfig { get; private set; }

		public int TargetWidth { get; private set; }

		public int TargetHeight { get; private set; }

		public bool ScaleDownOnly { get; private set; }

		public RequestCreator Config(Bitmap.Config config)
		{
			BitmapConfig = config;
			return this;
		}

		public RequestCreator Resize(int targetWidth, int targetHeight)
		{
			TargetWidth = targetWidth;
			TargetHeight = targetHeight;
			return this;
		}

		public RequestCreator OnlyScaleDown()
		{
			ScaleDownOnly = true;
			return this;
		}

		public Bitmap Get()
		{
			Bitmap bitmap;
			try
			{
				bitmap = Decode();
			}
			catch (Exception e) when (!(e is Java.IO.IOException))
			{
				throw new Java.IO.IOException(e.Message);
			}
			if (bitmap == null)
			{
				throw new Java.IO.IOException("Failed to load " + _path);
			}
			foreach (var transformation in _transformations)
			{
				bitmap = transformation.Transform(bitmap);
			}
			return bitmap;
		}

		Bitmap Decode()
		{
			if (string.IsNullOrEmpty(_path))
			{
				return null;
			}
			if (_path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
				|| _path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				var bytes = Http.GetByteArrayAsync(_path).GetAwaiter().GetResult();
				return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
			}
			if (_path.Contains("://"))
			{
				using (var stream = _context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(_path)))
				{
					return stream == null ? null : BitmapFactory.DecodeStream(stream);
				}
			}
			return File.Exists(_path) ? BitmapFactory.DecodeFile(_path) : null;
		}
	}
}

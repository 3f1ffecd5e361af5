// Stand-in for Square.Picasso's RequestCreator: Get loads the image at once (an http(s) URL over
// .NET's HttpClient, a content/file uri through the content resolver, or a file path) and decodes
// it; a failed load throws Java.IO.IOException, as Picasso's Get does. The bitmap config, size and
// scale-down asked for are kept, not applied.
using System;
using System.IO;
using System.Net.Http;
using Android.Content;
using Android.Graphics;

namespace Square.Picasso
{
	public class RequestCreator : Java.Lang.Object
	{
		static readonly HttpClient Http = new HttpClient();

		readonly Context _context;
		readonly string _path;

		internal RequestCreator(Context context, string path)
		{
			_context = context;
			_path = path;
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
			return bitmap ?? throw new Java.IO.IOException("Failed to load " + _path);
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

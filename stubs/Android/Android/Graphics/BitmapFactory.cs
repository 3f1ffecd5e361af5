// Stand-in for Mono.Android's Android.Graphics.BitmapFactory: decodes image files and streams
// (JPEG, PNG, WebP, GIF...) through SkiaSharp; null when the data is no image, as Android's.
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class BitmapFactory : Java.Lang.Object
	{
		static readonly Dictionary<int, string> ResourceFiles = new Dictionary<int, string>();

		/// <summary>The image file behind a drawable or mipmap resource id (the host gives them:
		/// no compiled resources ship here).</summary>
		internal static void RegisterResourceFile(int id, string path)
		{
			lock (ResourceFiles)
				ResourceFiles[id] = path;
		}

		/// <summary>Null when the resource has no image data here, as Android's for a resource it cannot decode.</summary>
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
		{
			string path;
			lock (ResourceFiles)
				ResourceFiles.TryGetValue(id, out path);
			return path == null ? null : DecodeFile(path);
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (string.IsNullOrEmpty(pathName) || !File.Exists(pathName))
				return null;
			using (var stream = File.OpenRead(pathName))
				return DecodeStream(stream, null, opts);
		}

		public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

		/// <summary>With InJustDecodeBounds only the size is read (into the options); InSampleSize
		/// shrinks by that power of two.</summary>
		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			if (stream == null)
				return null;
			var data = new MemoryStream();
			stream.CopyTo(data);
			data.Position = 0;
			using (var codec = SKCodec.Create(data))
			{
				if (codec == null)
					return null;
				if (opts != null)
				{
					opts.OutWidth = codec.Info.Width;
					opts.OutHeight = codec.Info.Height;
					opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
					if (opts.InJustDecodeBounds)
						return null;
				}
				var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
				using (var skia = new SKBitmap(info))
				{
					if (codec.GetPixels(info, skia.GetPixels()) is var result && result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
						return null;
					var sample = opts?.InSampleSize ?? 1;
					Bitmap bitmap;
					if (sample > 1)
					{
						using (var scaled = skia.Resize(new SKImageInfo(System.Math.Max(1, info.Width / sample), System.Math.Max(1, info.Height / sample), SKColorType.Bgra8888, SKAlphaType.Unpremul), SKFilterQuality.Medium))
							bitmap = Bitmap.FromSkia(scaled, opts?.InPreferredConfig);
					}
					else
						bitmap = Bitmap.FromSkia(skia, opts?.InPreferredConfig);
					if (opts != null)
					{
						opts.OutWidth = bitmap.Width;
						opts.OutHeight = bitmap.Height;
					}
					return bitmap;
				}
			}
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) =>
			DecodeStream(new MemoryStream(data, offset, length), null, null);

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; }
			public bool InMutable { get; set; }
			public bool InScaled { get; set; } = true;
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}
	}
}

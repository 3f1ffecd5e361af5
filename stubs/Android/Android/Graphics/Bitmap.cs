// Stand-in for Mono.Android's Android.Graphics.Bitmap: a picture's size and ARGB pixels kept in
// memory; scaling, decoding (BitmapFactory) and encoding (Compress) go through SkiaSharp.
using System;
using System.IO;
using Android.Util;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed partial class Bitmap : Java.Lang.Object
	{
		int[] _pixels;

		Bitmap(int width, int height, Config config, int[] pixels)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			Width = width;
			Height = height;
			BitmapConfig = config;
			_pixels = pixels ?? new int[width * height];
		}

		public int Width { get; }
		public int Height { get; }
		public Config BitmapConfig { get; }
		public bool IsRecycled { get; private set; }
		public bool IsMutable { get; private set; } = true;

		/// <summary>The density (dpi) the pixels are meant for; 0 when none.</summary>
		public int Density { get; set; }

		public int ByteCount => Width * Height * (BitmapConfig == Config.Rgb565 ? 2 : 4);
		public bool HasAlpha => BitmapConfig != Config.Rgb565;

		public Config GetConfig() => BitmapConfig;

		public int GetScaledWidth(DisplayMetrics metrics) => ScaleFromDensity(Width, metrics?.DensityDpi ?? 0);
		public int GetScaledHeight(DisplayMetrics metrics) => ScaleFromDensity(Height, metrics?.DensityDpi ?? 0);

		int ScaleFromDensity(int size, int targetDensity) =>
			Density == 0 || targetDensity == 0 || Density == targetDensity ? size : (size * targetDensity + (Density >> 1)) / Density;

		public int GetPixel(int x, int y)
		{
			CheckAlive();
			CheckPixel(x, y);
			return _pixels[y * Width + x];
		}

		public void SetPixel(int x, int y, int color)
		{
			CheckAlive();
			CheckPixel(x, y);
			_pixels[y * Width + x] = color;
		}

		public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
		{
			CheckAlive();
			for (var row = 0; row < height; row++)
				Array.Copy(_pixels, (y + row) * Width + x, pixels, offset + row * stride, width);
		}

		public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
		{
			CheckAlive();
			for (var row = 0; row < height; row++)
				Array.Copy(pixels, offset + row * stride, _pixels, (y + row) * Width + x, width);
		}

		public void EraseColor(int color)
		{
			CheckAlive();
			Array.Fill(_pixels, color);
		}

		/// <summary>Frees the pixels; a recycled bitmap can no longer be read.</summary>
		public void Recycle()
		{
			IsRecycled = true;
			_pixels = null;
		}

		/// <summary>Writes the picture to the stream in the format asked (quality 0-100 for JPEG/WebP).</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			CheckAlive();
			if (quality < 0 || quality > 100)
				throw new ArgumentException("quality must be 0..100");
			using (var skia = ToSkia())
			using (var image = SKImage.FromBitmap(skia))
			using (var data = image.Encode(format.Skia, quality))
			{
				if (data == null)
					return false;
				data.SaveTo(stream);
				stream.Flush();
				return true;
			}
		}

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, config, null);

		public static Bitmap CreateBitmap(Bitmap src) => CreateBitmap(src, 0, 0, src.Width, src.Height);

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
		{
			source.CheckAlive();
			if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height)
				throw new ArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
			var copy = new Bitmap(width, height, source.BitmapConfig, null) { Density = source.Density };
			for (var row = 0; row < height; row++)
				Array.Copy(source._pixels, (y + row) * source.Width + x, copy._pixels, row * width, width);
			return copy;
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			src.CheckAlive();
			if (dstWidth == src.Width && dstHeight == src.Height)
				return src;
			using (var skia = src.ToSkia())
			using (var scaled = skia.Resize(new SKImageInfo(dstWidth, dstHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul),
				filter ? SKFilterQuality.Medium : SKFilterQuality.None))
			{
				var result = FromSkia(scaled, src.BitmapConfig);
				result.Density = src.Density;
				return result;
			}
		}

		internal static Bitmap FromSkia(SKBitmap skia, Config config)
		{
			var pixels = new int[skia.Width * skia.Height];
			var colors = skia.Pixels;
			for (var i = 0; i < pixels.Length; i++)
				pixels[i] = (int)(uint)colors[i];
			return new Bitmap(skia.Width, skia.Height, config ?? Config.Argb8888, pixels);
		}

		SKBitmap ToSkia()
		{
			var skia = new SKBitmap(new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
			var colors = new SKColor[_pixels.Length];
			for (var i = 0; i < colors.Length; i++)
				colors[i] = new SKColor(unchecked((uint)_pixels[i]));
			skia.Pixels = colors;
			return skia;
		}

		void CheckAlive()
		{
			if (IsRecycled)
				throw new InvalidOperationException("Can't call on a recycled bitmap");
		}

		void CheckPixel(int x, int y)
		{
			if (x < 0 || x >= Width)
				throw new ArgumentException("x must be < bitmap.width()");
			if (y < 0 || y >= Height)
				throw new ArgumentException("y must be < bitmap.height()");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_pixels = null;
			base.Dispose(disposing);
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat(string name, SKEncodedImageFormat skia)
			{
				Name = name;
				Skia = skia;
			}

			public string Name { get; }
			internal SKEncodedImageFormat Skia { get; }

			public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG", SKEncodedImageFormat.Jpeg);
			public static CompressFormat Png { get; } = new CompressFormat("PNG", SKEncodedImageFormat.Png);
			public static CompressFormat Webp { get; } = new CompressFormat("WEBP", SKEncodedImageFormat.Webp);

			public override string ToString() => Name;
		}

		public sealed class Config : Java.Lang.Object
		{
			Config(string name) { Name = name; }

			public string Name { get; }

			public static Config Alpha8 { get; } = new Config("ALPHA_8");
			public static Config Rgb565 { get; } = new Config("RGB_565");
			public static Config Argb8888 { get; } = new Config("ARGB_8888");

			public override string ToString() => Name;
		}
	}
}

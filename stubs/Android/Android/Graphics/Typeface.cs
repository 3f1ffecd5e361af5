// Stand-in for Mono.Android's Android.Graphics.Typeface: a font (its file or asset name, its style)
// loaded through SkiaSharp so text can be measured with it.
using System;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Typeface : Java.Lang.Object
	{
		Typeface(string source, TypefaceStyle style, SKTypeface skia)
		{
			Source = source;
			Style = style;
			Skia = skia;
		}

		/// <summary>Where the font came from (a file path, an asset name, or a family name).</summary>
		public string Source { get; }
		public TypefaceStyle Style { get; }
		public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
		public bool IsItalic => (Style & TypefaceStyle.Italic) != 0;
		internal SKTypeface Skia { get; }

		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal, null);
		public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold, null);
		public static Typeface SansSerif => Default;
		public static Typeface Serif { get; } = new Typeface("serif", TypefaceStyle.Normal, null);
		public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal, null);

		public static Typeface Create(Typeface family, TypefaceStyle style) =>
			new Typeface((family ?? Default).Source, style, (family ?? Default).Skia);

		public static Typeface Create(string familyName, TypefaceStyle style) =>
			new Typeface(familyName ?? Default.Source, style, null);

		/// <summary>As Android's: a file that is not a font fails.</summary>
		public static Typeface CreateFromFile(string path)
		{
			var skia = File.Exists(path) ? SKTypeface.FromFile(path) : null;
			if (skia == null)
				throw new Java.Lang.RuntimeException("Font asset not found " + path);
			return new Typeface(path, TypefaceStyle.Normal, skia);
		}

		public static Typeface CreateFromAsset(AssetManager mgr, string path)
		{
			SKTypeface skia = null;
			try
			{
				using (var stream = mgr.Open(path))
				{
					var copy = new MemoryStream();
					stream.CopyTo(copy);
					copy.Position = 0;
					skia = SKTypeface.FromStream(copy);
				}
			}
			catch (IOException)
			{
				throw new Java.Lang.RuntimeException("Font asset not found " + path);
			}
			// As Android's: an asset that is there but is no font it can read gives the default typeface.
			return skia == null ? Default : new Typeface(path, TypefaceStyle.Normal, skia);
		}
	}
}

using System;
using Android.Graphics;
using Square.Picasso;

namespace Ralmetra.Helpers
{
	/// <summary>
	/// The cover transformation the older screens hand to Picasso: a cover is scaled to the width it is
	/// shown at (keeping its aspect ratio) and stretched to MinHeight when it would come out lower.
	/// Caption names the cover (title and url) in the key and in the image view's tag.
	/// </summary>
	public class CoverTransform : Java.Lang.Object, ITransformation
	{
		private readonly int _width;

		public CoverTransform(int width)
		{
			_width = width;
		}

		public int MinHeight { get; set; }

		public string Caption { get; set; }

		public string Key => $"cover({_width}x{MinHeight}) {Caption}";

		public Bitmap Transform(Bitmap source)
		{
			if (_width <= 0 || source.Width <= 0)
				return source;
			var height = Math.Max(MinHeight, (int)((long)source.Height * _width / source.Width));
			if (height == source.Height && _width == source.Width)
				return source;
			var result = Bitmap.CreateScaledBitmap(source, _width, Math.Max(1, height), true);
			// As Picasso asks of a transformation that returns a new bitmap, the source is recycled.
			source.Recycle();
			return result;
		}

		public override string ToString() => Key;
	}
}

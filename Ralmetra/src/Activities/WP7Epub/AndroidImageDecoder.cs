/*
 * Measures embedded images for the chapter processor without producing a bitmap, and supplies a
 * JPEG encoder that later resizes the original bytes.
 */
using System.Drawing;
using Android.Graphics;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Activities.WP7Epub
{
	public class AndroidImageDecoder : IImageBoundDecoder<Bitmap>
	{
		// The chapter processor asks for the image's own bounds (as its header reader gives them), unscaled.
		Bitmap IImageBoundDecoder<Bitmap>.DecodeImageAndBound(ImageSize size, byte[] imgData) => DecodeImageAndBound(size, imgData, 1.0);

		/// <summary>
		/// Decodes only the image header (InJustDecodeBounds) and writes the scaled size into the
		/// caller's ImageSize. It always returns null. For example, an 800x600 image at scale 1.5
		/// gives 1200x900, with fractions truncated.
		/// </summary>
		public Bitmap DecodeImageAndBound(ImageSize size, byte[] imgData, double imgScale)
		{
			BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeByteArray(imgData, 0, imgData.Length, options);
			size.Height = (int)(imgScale * options.OutHeight);
			size.Width = (int)(imgScale * options.OutWidth);
			return null;
		}
		/// <summary>
		/// Ignores the decoded bitmap and wraps the raw bytes, since decoding here never yields
		/// one.
		/// </summary>
		public IJpegEncoder GetWriteable(Bitmap decoded, byte[] imgData)
		{
			return new AndroidJpegEncoder(imgData);
		}
	}
}

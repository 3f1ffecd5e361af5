/*
 * Re-encodes held image bytes as a JPEG at a requested size. The original dimensions are read from
 * the header on the first save and cached. A sample size is then chosen so the decode loads less
 * data, and the result is scaled exactly and compressed into the output stream.
 */
using System;
using System.Drawing;
using System.IO;
using Android.Graphics;
using Ralmetra.Core.Epub.Reader;

namespace Ralmetra.Activities.WP7Epub
{
	public class AndroidJpegEncoder : IJpegEncoder, IDisposable
	{
		byte[] imgBytes;
		int origW, origH;

		internal AndroidJpegEncoder(byte[] img)
		{
			this.imgBytes = img;
			this.origH = -1;
			this.origW = -1;
		}
		#region IJpegEncoder implementation
		public void SaveJpeg(Stream output, int w, int h, int rotation, int quality)
		{
			if (origW == -1 || origH == -1)
			{
				this.DecodeImageSize();
			}
			int sampleSize = 1;
			if (w < origW || h < origH)
			{
				// Grows sampleSize until the decoded pixel count, origW*origH / sampleSize², no
				// longer exceeds w*h. Example: 2000x1500 down to 500x375 needs 3,000,000/s² ≤
				// 187,500, so s = 4.
				for (int reqHar = (w * h), actualHar = origW * origH; actualHar * ((double)1 / Math.Pow(sampleSize, 2)) > reqHar ; sampleSize++)
				{
				}
			}
			var options = new BitmapFactory.Options() { InSampleSize = sampleSize };
			var img = BitmapFactory.DecodeByteArray(imgBytes, 0, imgBytes.Length, options);
			try
			{
				var scaled = Bitmap.CreateScaledBitmap(img, w, h, true);
				try
				{
					if(!scaled.Compress(Bitmap.CompressFormat.Jpeg, quality, output))
						throw new Exception("failed to save jpeg");
				}
				finally
				{
					// CreateScaledBitmap can return the source itself when no scaling is needed;
					// in that case the bitmap is recycled once, in the outer finally.
					if (!scaled.Equals(img))
					{
						scaled.Recycle();
						scaled.Dispose();
					}
				}
			}
			finally
			{
				img.Recycle();
				img.Dispose();
			}
		}
		#endregion

		private void DecodeImageSize()
		{
			BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeByteArray(imgBytes, 0, imgBytes.Length, options);
			this.origH = options.OutHeight;
			this.origW = options.OutWidth;
		}
		/// <summary>
		/// Releases only the byte-array reference; bitmaps are already recycled inside each
		/// SaveJpeg call.
		/// </summary>
		public void Dispose()
		{
			this.imgBytes = null;
		}
	}
}

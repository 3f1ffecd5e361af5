/*
 * Describes an image referenced by a chapter, with its original pixel size and input position, and
 * fits that size into a screen box.
 */
namespace Ralmetra.Core.Epub.Reader.Container {
	using System;
	using System.Collections.Concurrent;
	using System.Linq;
	using System.Security.Cryptography;

	public class ImageSize {
		public int Width { get; set; }
		public int Height { get; set; }
		public bool NeedsResize { set; private get; }
	}

	public class ImageData {
		public ContentItem Image { get; internal set; }
		public int OriginalWidth { get; internal set; }
		public int OriginalHeight { get; internal set; }
		public int InputPosition { get; internal set; }

		/// <summary>
		/// Returns the original size when it is strictly smaller than the box in both dimensions.
		/// Otherwise both sides are scaled by the smaller ratio and truncated: 1200x800 into
		/// 600x600 uses 0.5 and gives 600x400.
		/// </summary>
		public ImageSize FitToScreen(int width, int height) {
			var res = new ImageSize {Width = OriginalWidth, Height = OriginalHeight};
			if(res.Width < width && res.Height < height) {
				return res;
			}
			res.NeedsResize = true;
			float scaleByWidth = ((float)width)/res.Width;
			float scaleByHeight = ((float)height)/res.Height;
			var scale = Math.Min(scaleByWidth, scaleByHeight);
			res.Width = (int)(res.Width*scale);
			res.Height = (int)(res.Height*scale);
			return res;
		}

		public override string ToString() {
			return this.Image.ZipPath;
		}
	}
}

// Stand-in for ColorThiefDotNet's ColorThief (Android build): the dominant colours of a bitmap. Every
// quality-th pixel (opaque ones, and not near-white ones when asked) is put in a box of 8x8x8 colour
// values; the fullest boxes, most pixels first, give the palette as their pixels' average colours.
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace ColorThiefDotNet
{
	public class ColorThief
	{
		public List<QuantizedColor> GetPalette(Bitmap sourceImage, int colorCount, int quality, bool ignoreWhite)
		{
			int width = sourceImage.Width;
			int height = sourceImage.Height;
			var pixels = new int[width * height];
			sourceImage.GetPixels(pixels, 0, width, 0, 0, width, height);

			var boxes = new Dictionary<int, long[]>();
			for (var i = 0; i < pixels.Length; i += System.Math.Max(1, quality))
			{
				var argb = pixels[i];
				int a = (argb >> 24) & 0xFF, r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
				if (a < 125 || (ignoreWhite && r > 250 && g > 250 && b > 250))
				{
					continue;
				}

				var key = ((r >> 3) << 10) | ((g >> 3) << 5) | (b >> 3);
				if (!boxes.TryGetValue(key, out var sums))
				{
					boxes[key] = sums = new long[4];
				}

				sums[0] += r;
				sums[1] += g;
				sums[2] += b;
				sums[3]++;
			}

			return boxes.Values
				.OrderByDescending(sums => sums[3])
				.Take(colorCount)
				.Select(sums => new QuantizedColor(
					new Color { A = 255, R = (byte)(sums[0] / sums[3]), G = (byte)(sums[1] / sums[3]), B = (byte)(sums[2] / sums[3]) },
					(int)sums[3]))
				.ToList();
		}
	}
}

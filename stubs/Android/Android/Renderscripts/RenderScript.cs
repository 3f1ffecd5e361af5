// Stand-in for Mono.Android's Android.Renderscripts (RenderScript, Element, Allocation, ScriptIntrinsicBlur): the
// device's GPU compute is not rebuilt. Allocations hold a bitmap's pixels; the blur intrinsic passes its input's
// pixels to its output as they are (a plain copy, no blur), and CopyTo writes them into a bitmap.
using Android.Content;
using Android.Graphics;

namespace Android.Renderscripts
{
	public class RenderScript : Java.Lang.Object
	{
		RenderScript() { }

		public static RenderScript Create(Context ctx) => new RenderScript();
	}

	public class Element : Java.Lang.Object
	{
		Element() { }

		public static Element U8_4(RenderScript rs) => new Element();
	}

	public class Allocation : Java.Lang.Object
	{
		internal int Width;
		internal int Height;
		internal int[] Pixels;

		Allocation() { }

		public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b)
		{
			var allocation = new Allocation { Width = b.Width, Height = b.Height, Pixels = new int[b.Width * b.Height] };
			b.GetPixels(allocation.Pixels, 0, b.Width, 0, 0, b.Width, b.Height);
			return allocation;
		}

		public void CopyTo(Bitmap b) => b.SetPixels(Pixels, 0, Width, 0, 0, Width, Height);
	}

	public class ScriptIntrinsicBlur : Java.Lang.Object
	{
		Allocation _input;

		ScriptIntrinsicBlur() { }

		public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();

		public float Radius { get; private set; }

		public void SetRadius(float radius) => Radius = radius;

		public void SetInput(Allocation ain) => _input = ain;

		public void ForEach(Allocation aout) => System.Array.Copy(_input.Pixels, aout.Pixels, System.Math.Min(_input.Pixels.Length, aout.Pixels.Length));
	}
}

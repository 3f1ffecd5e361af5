// Stand-in for the Support Library's Android.Support.V8.Renderscript (RenderScript, Element, Allocation,
// ScriptIntrinsicBlur): the platform's RenderScript stand-in under the support library's names (a plain copy,
// no blur).
using Android.Content;
using Android.Graphics;

namespace Android.Support.V8.Renderscript
{
	public class RenderScript : Java.Lang.Object
	{
		internal Android.Renderscripts.RenderScript Platform { get; private set; }

		public static RenderScript Create(Context ctx) => new RenderScript { Platform = Android.Renderscripts.RenderScript.Create(ctx) };
	}

	public class Element : Java.Lang.Object
	{
		internal Android.Renderscripts.Element Platform { get; private set; }

		public static Element U8_4(RenderScript rs) => new Element { Platform = Android.Renderscripts.Element.U8_4(rs.Platform) };
	}

	public class Allocation : Java.Lang.Object
	{
		internal Android.Renderscripts.Allocation Platform { get; private set; }

		public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b) => new Allocation { Platform = Android.Renderscripts.Allocation.CreateFromBitmap(rs.Platform, b) };

		public void CopyTo(Bitmap b) => Platform.CopyTo(b);
	}

	public class ScriptIntrinsicBlur : Java.Lang.Object
	{
		Android.Renderscripts.ScriptIntrinsicBlur _platform;

		public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur { _platform = Android.Renderscripts.ScriptIntrinsicBlur.Create(rs.Platform, e.Platform) };

		public void SetRadius(float radius) => _platform.SetRadius(radius);

		public void SetInput(Allocation ain) => _platform.SetInput(ain.Platform);

		public void ForEach(Allocation aout) => _platform.ForEach(aout.Platform);
	}
}

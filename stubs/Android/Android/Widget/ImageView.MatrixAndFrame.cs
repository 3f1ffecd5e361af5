// Stand-in for Mono.Android's Android.Widget.ImageView (the older app's members): the image matrix and
// SetFrame, which places the view (true when its frame changed).
using Android.Graphics;

namespace Android.Widget
{
	public partial class ImageView
	{
		public Matrix ImageMatrix { get; set; } = new Matrix();

		protected virtual bool SetFrame(int l, int t, int r, int b)
		{
			var changed = l != Left || t != Top || r != Right || b != Bottom;
			Layout(l, t, r, b);
			return changed;
		}
	}
}

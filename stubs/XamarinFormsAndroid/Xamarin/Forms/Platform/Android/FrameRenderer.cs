// Stand-in for Xamarin.Forms.Platform.Android's (legacy) FrameRenderer: a view group standing for a
// Forms Frame, in its background colour.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
	public class FrameRenderer : VisualElementRenderer<Frame>
	{
		public FrameRenderer(Context context) : base(context)
		{
		}
	}
}

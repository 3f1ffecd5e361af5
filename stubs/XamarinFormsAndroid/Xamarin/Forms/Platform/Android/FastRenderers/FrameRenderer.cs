// Stand-in for Xamarin.Forms.Platform.Android.FastRenderers' FrameRenderer: the card that stands
// for a frame (the app's are MAUI ones) and is its own control, in the frame's background colour
// and at its card elevation. Nothing is drawn.
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
	using Frame = Microsoft.Maui.Controls.Frame;

	public class FrameRenderer : VisualElementRenderer<Frame>
	{
		public FrameRenderer(Context context) : base(context)
		{
		}

		// The card's own elevation, in pixels (CardView's cardElevation).
		public float CardElevation { get; set; }

		protected ViewGroup Control => this;
	}
}

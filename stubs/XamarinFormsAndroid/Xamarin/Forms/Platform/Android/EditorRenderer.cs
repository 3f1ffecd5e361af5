// Stand-in for Xamarin.Forms.Platform.Android's EditorRenderer: a Forms Editor shown in a
// FormsEditText.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	public class EditorRenderer : EditorRendererBase<FormsEditText>
	{
		// The obsolete form (before contexts were passed): the activity Forms was started with.
		[System.Obsolete("Use EditorRenderer(Context)")]
		public EditorRenderer() : this(Forms.Context)
		{
		}

		public EditorRenderer(Context context) : base(context)
		{
		}

		protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

		protected override EditText EditText => Control;
	}
}

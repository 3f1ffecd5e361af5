// Stand-in for Xamarin.Forms.Platform.Android's EditorRenderer: a Forms Editor shown in a
// FormsEditText.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	public class EditorRenderer : EditorRendererBase<FormsEditText>
	{
		public EditorRenderer(Context context) : base(context)
		{
		}

		protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

		protected override EditText EditText => Control;
	}
}

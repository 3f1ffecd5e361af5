// Stand-in for Xamarin.Forms.Platform.Android's ListViewRenderer: an Android list view standing for
// a list view (the app's are MAUI ones).
using Android.Content;
using AListView = Android.Widget.ListView;

namespace Xamarin.Forms.Platform.Android
{
	using ListView = Microsoft.Maui.Controls.ListView;

	public class ListViewRenderer : ViewRenderer<ListView, AListView>
	{
		// The obsolete form (before contexts were passed): the activity Forms was started with.
		[System.Obsolete("Use ListViewRenderer(Context)")]
		public ListViewRenderer() : this(Forms.Context)
		{
		}

		public ListViewRenderer(Context context) : base(context)
		{
		}

		protected override AListView CreateNativeControl() => new AListView(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(CreateNativeControl());
			base.OnElementChanged(e);
		}
	}
}

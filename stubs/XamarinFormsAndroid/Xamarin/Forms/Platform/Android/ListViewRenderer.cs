// Stand-in for Xamarin.Forms.Platform.Android's ListViewRenderer: an Android list view standing for
// a Forms ListView.
using Android.Content;
using AListView = Android.Widget.ListView;

namespace Xamarin.Forms.Platform.Android
{
	public class ListViewRenderer : ViewRenderer<ListView, AListView>
	{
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

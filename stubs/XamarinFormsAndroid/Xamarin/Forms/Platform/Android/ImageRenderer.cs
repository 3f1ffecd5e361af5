// Stand-in for Xamarin.Forms.Platform.Android's (legacy) ImageRenderer: an Android image view
// standing for an image (the app's are MAUI ones); a file source is looked up among the app's
// drawables.
using System.ComponentModel;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	using FileImageSource = Microsoft.Maui.Controls.FileImageSource;
	using Image = Microsoft.Maui.Controls.Image;

	public class ImageRenderer : ViewRenderer<Image, ImageView>
	{
		public ImageRenderer(Context context) : base(context)
		{
		}

		protected override ImageView CreateNativeControl() => new ImageView(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(CreateNativeControl());

			UpdateSource();
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Image.SourceProperty.PropertyName)
				UpdateSource();
			base.OnElementPropertyChanged(sender, e);
		}

		void UpdateSource()
		{
			if (Control == null || Element == null)
				return;
			if (Element.Source is FileImageSource fileSource)
				Control.SetImageDrawable(ResourceManager.GetDrawable(Context, fileSource.File));
			else
				Control.SetImageDrawable(null);
		}
	}
}

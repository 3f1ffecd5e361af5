// Stand-in for Xamarin.Forms.Platform.Android's BoxRenderer: a view group standing for a Forms
// BoxView, in its colour.
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
	public class BoxRenderer : VisualElementRenderer<BoxView>
	{
		public BoxRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
		{
			base.OnElementChanged(e);
			UpdateColor();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == BoxView.ColorProperty.PropertyName)
				UpdateColor();
		}

		void UpdateColor()
		{
			if (Element != null && Element.Color != Color.Default)
				SetBackgroundColor(Element.Color.ToAndroid());
		}
	}
}

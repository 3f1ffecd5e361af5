// Stand-in for Xamarin.Forms.Platform.Android's (legacy) LabelRenderer: an Android text view
// standing for a label (the app's are MAUI ones), with its text, colour and size.
using System.ComponentModel;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	using Label = Microsoft.Maui.Controls.Label;

	public class LabelRenderer : ViewRenderer<Label, TextView>
	{
		// The obsolete form (before contexts were passed): the activity Forms was started with.
		[System.Obsolete("Use LabelRenderer(Context)")]
		public LabelRenderer() : this(Forms.Context)
		{
		}

		public LabelRenderer(Context context) : base(context)
		{
		}

		protected override TextView CreateNativeControl() => new TextView(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(CreateNativeControl());

			UpdateText();
			UpdateTextColor();
			UpdateFont();
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName)
				UpdateText();
			else if (e.PropertyName == Label.TextColorProperty.PropertyName)
				UpdateTextColor();
			else if (e.PropertyName == Label.FontSizeProperty.PropertyName || e.PropertyName == Label.FontAttributesProperty.PropertyName
				|| e.PropertyName == Label.FontFamilyProperty.PropertyName)
				UpdateFont();
			base.OnElementPropertyChanged(sender, e);
		}

		void UpdateText()
		{
			if (Control != null && Element != null)
				Control.Text = Element.FormattedText?.ToString() ?? Element.Text;
		}

		void UpdateTextColor()
		{
			if (Control != null && Element != null && Element.TextColor != null)
				Control.SetTextColor(Element.TextColor.ToAndroid());
		}

		void UpdateFont()
		{
			if (Control == null || Element == null)
				return;
			var font = ((Microsoft.Maui.ITextStyle)Element).Font;
			Control.Typeface = font.ToTypeface();
			Control.TextSize = font.ToScaledPixel();
		}
	}
}

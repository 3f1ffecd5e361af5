// Stand-in for Xamarin.Forms.Platform.Android.AppCompat's ButtonRenderer: an AppCompat button
// standing for a button (the app's are MAUI ones), with its text, colours and enabled state; a
// click sends Clicked.
using System.ComponentModel;
using Android.Content;
using AndroidX.AppCompat.Widget;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	using Button = Microsoft.Maui.Controls.Button;
	using IButtonController = Microsoft.Maui.Controls.IButtonController;

	public class ButtonRenderer : ViewRenderer<Button, AppCompatButton>
	{
		public ButtonRenderer(Context context) : base(context)
		{
		}

		protected override AppCompatButton CreateNativeControl() => new AppCompatButton(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (e.NewElement != null && Control == null)
			{
				var button = CreateNativeControl();
				button.Click += (sender, args) => ((IButtonController)Element)?.SendClicked();
				SetNativeControl(button);
			}

			UpdateText();
			UpdateTextColor();
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Button.TextProperty.PropertyName)
				UpdateText();
			else if (e.PropertyName == Button.TextColorProperty.PropertyName)
				UpdateTextColor();
			base.OnElementPropertyChanged(sender, e);
		}

		protected override void UpdateBackgroundColor()
		{
			if (Control != null && Element != null && Element.BackgroundColor != null)
				Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
		}

		void UpdateText()
		{
			if (Control != null && Element != null)
				Control.Text = Element.Text;
		}

		void UpdateTextColor()
		{
			if (Control != null && Element != null && Element.TextColor != null)
				Control.SetTextColor(Element.TextColor.ToAndroid());
		}
	}
}

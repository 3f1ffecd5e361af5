// Stand-in for Xamarin.Forms.Platform.Android's (legacy) ButtonRenderer: an Android button standing
// for a Forms Button, with its text and enabled state; a click sends the button's Clicked.
using System.ComponentModel;
using Android.Content;
using AButton = Android.Widget.Button;

namespace Xamarin.Forms.Platform.Android
{
	public class ButtonRenderer : ViewRenderer<Button, AButton>
	{
		public ButtonRenderer(Context context) : base(context)
		{
		}

		protected override AButton CreateNativeControl() => new AButton(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (e.NewElement != null && Control == null)
			{
				var button = CreateNativeControl();
				button.Click += (sender, args) => ((IButtonController)Element)?.SendClicked();
				SetNativeControl(button);
			}

			UpdateText();
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Button.TextProperty.PropertyName)
				UpdateText();
			base.OnElementPropertyChanged(sender, e);
		}

		void UpdateText()
		{
			if (Control != null && Element != null)
				Control.Text = Element.Text;
		}
	}
}

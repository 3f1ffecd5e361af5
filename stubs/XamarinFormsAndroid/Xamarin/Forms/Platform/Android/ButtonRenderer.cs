// Stand-in for Xamarin.Forms.Platform.Android's (legacy) ButtonRenderer: an Android button standing
// for a button (the app's are MAUI ones), with its text and enabled state; a click sends the
// button's Clicked.
using System.ComponentModel;
using Android.Content;
using AButton = Android.Widget.Button;

namespace Xamarin.Forms.Platform.Android
{
	using Button = Microsoft.Maui.Controls.Button;
	using IButtonController = Microsoft.Maui.Controls.IButtonController;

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
				// Forms sets the button's click listener (a Click handler added later replaces it, as on Android).
				button.SetOnClickListener(new ClickListener(this));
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

		sealed class ClickListener : Java.Lang.Object, global::Android.Views.View.IOnClickListener
		{
			readonly ButtonRenderer _renderer;

			public ClickListener(ButtonRenderer renderer) => _renderer = renderer;

			public void OnClick(global::Android.Views.View v) => ((IButtonController)_renderer.Element)?.SendClicked();
		}
	}
}

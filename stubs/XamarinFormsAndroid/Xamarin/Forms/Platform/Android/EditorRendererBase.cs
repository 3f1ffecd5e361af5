// Stand-in for Xamarin.Forms.Platform.Android's EditorRendererBase<TControl>: an edit text standing
// for a Forms Editor; typing sets the editor's Text, and its Text shows in the edit text.
using System.ComponentModel;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	public abstract class EditorRendererBase<TControl> : ViewRenderer<Editor, TControl>
		where TControl : EditText
	{
		protected EditorRendererBase(Context context) : base(context)
		{
		}

		protected abstract EditText EditText { get; }

		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			if (e.NewElement != null && Control == null)
			{
				var control = CreateNativeControl();
				control.TextChanged += (sender, args) =>
				{
					if (Element != null && Element.Text != control.Text)
						((IElementController)Element).SetValueFromRenderer(Editor.TextProperty, control.Text);
				};
				SetNativeControl(control);
			}

			UpdateText();
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Editor.TextProperty.PropertyName)
				UpdateText();
			base.OnElementPropertyChanged(sender, e);
		}

		void UpdateText()
		{
			if (EditText != null && Element != null && EditText.Text != Element.Text)
				EditText.Text = Element.Text;
		}
	}
}

// Stand-in for Xamarin.Forms.Platform.Android's SliderRenderer: an Android seek bar standing for a
// slider (the app's are MAUI ones; progress 0..1000 over Minimum..Maximum); moving it sets the
// slider's Value.
using System.ComponentModel;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	using IElementController = Microsoft.Maui.Controls.IElementController;
	using ISliderController = Microsoft.Maui.Controls.ISliderController;
	using Slider = Microsoft.Maui.Controls.Slider;

	public class SliderRenderer : ViewRenderer<Slider, SeekBar>, SeekBar.IOnSeekBarChangeListener
	{
		const int Steps = 1000;

		public SliderRenderer(Context context) : base(context)
		{
		}

		protected override SeekBar CreateNativeControl() => new SeekBar(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
		{
			if (e.NewElement != null && Control == null)
			{
				var seekBar = CreateNativeControl();
				seekBar.Max = Steps;
				seekBar.SetOnSeekBarChangeListener(this);
				SetNativeControl(seekBar);
			}

			UpdateProgress();
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Slider.ValueProperty.PropertyName || e.PropertyName == Slider.MinimumProperty.PropertyName
				|| e.PropertyName == Slider.MaximumProperty.PropertyName)
				UpdateProgress();
			base.OnElementPropertyChanged(sender, e);
		}

		void SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
		{
			if (fromUser && Element != null)
				((IElementController)Element).SetValueFromRenderer(Slider.ValueProperty,
					Element.Minimum + (Element.Maximum - Element.Minimum) * progress / Steps);
		}

		void SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar) => ((ISliderController)Element)?.SendDragStarted();

		void SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar) => ((ISliderController)Element)?.SendDragCompleted();

		void UpdateProgress()
		{
			if (Control == null || Element == null)
				return;
			var range = Element.Maximum - Element.Minimum;
			Control.Progress = range <= 0 ? 0 : (int)((Element.Value - Element.Minimum) / range * Steps);
		}
	}
}

using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Ralmetra.Controls;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
	/// <summary>
	/// Wraps SwitchCompat and keeps Checked in step both ways.
	/// </summary>
	public class SwitchControlRenderer : ViewRenderer<SwitchControl, global::AndroidX.AppCompat.Widget.SwitchCompat>
	{
		 public SwitchControlRenderer(Context context) : base(context)
		 {
		 }

		 protected override void OnElementChanged(ElementChangedEventArgs<SwitchControl> e)
		 {
			  base.OnElementChanged(e);

			  if (e.OldElement != null)
			  {
					Control.CheckedChange -= ControlOnCheckedChange;
			  }

			  if (e.NewElement == null)
			  {
					return;
			  }

			  if (Control == null)
			  {
					SetNativeControl(new global::AndroidX.AppCompat.Widget.SwitchCompat(Context));
			  }

			  // The state is copied from each new element, on a new control or a reused one.
			  Control.Checked = Element.Checked;
			  // The handler is attached after Checked is set, so copying the state does not write
			  // back to the element.
			  Control.CheckedChange += ControlOnCheckedChange;
		 }

		 private void ControlOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		 {
			  if (Element == null)
			  {
					return;
			  }

			  Element.Checked = e.IsChecked;
		 }

		 protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		 {
			  if (Element == null || Control == null)
			  {
					return;
			  }

			  switch (e.PropertyName)
			  {
					// Checked is applied here and not passed to the base class; every other
					// property is.
					case nameof(SwitchControl.Checked) :
						 Control.Checked = Element.Checked;
						 break;
					default:
						 base.OnElementPropertyChanged(sender, e);
						 break;
			  }
		 }
	}
}

/*
 * Applies TintColor as a source-in color filter to the native image, or clears the filter when
 * tinting is off or the color is transparent. The tint is reapplied on element change and whenever
 * the color, the enabled flag or the image source changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Ralmetra.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
	 public class TintedImageRenderer : ImageRenderer
	 {
		  public TintedImageRenderer(Context context) : base(context)
		  {
		  }

		  protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		  {
				base.OnElementChanged(e);
				UpdateTint();
		  }

		  protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		  {
				base.OnElementPropertyChanged(sender, e);
				if (e.PropertyName == TintedImage.TintColorProperty.PropertyName ||
					 e.PropertyName == TintedImage.IsTintEnabledProperty.PropertyName ||
					 e.PropertyName == Image.SourceProperty.PropertyName)
				{
					 UpdateTint();
				}
		  }

		  private void UpdateTint()
		  {
				if (Control == null || Element == null)
				{
					 return;
				}

				// Treats the element as a TintedImage, and builds a new filter on every call that
				// applies a tint.
				var element = Element as TintedImage;

				if (!element.IsTintEnabled || element.TintColor.Equals(Colors.Transparent))
				{
					 if (Control.ColorFilter != null)
					 {
						  Control.ClearColorFilter();
					 }
					 return;
				}

				var filter = new PorterDuffColorFilter(element.TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
				Control.SetColorFilter(filter);
		  }
	 }
}

/*
 * Sets the Android content description of the effect's native view from the element's
 * accessibility description. When that is blank it uses the Android-specific one, and it makes the
 * view focusable. Nothing is undone on detach.
 */
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Optional;
using Xamarin.Forms.Platform.Android;

using XF = Xamarin.Forms;

namespace Ralmetra.Droid.Renderers.Effects
{
	public class AccessibilityPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
			UpdateContentDescription();
        }

		private void UpdateContentDescription()
		{
			var description = Accessibility.GetDescription(Element);

			if (string.IsNullOrWhiteSpace(description))
				description = Accessibility.GetAndroidDescription(Element);

			// When Control is null, the container view gets the description and focus instead.
			var nativeView = Control ?? Container;

			nativeView.ContentDescription = description;

			nativeView.Focusable = true;

			if (nativeView.RootView is IVisualElementRenderer viewRenderer)
            {
				viewRenderer.View.Focusable = true;
			}
		}

		protected override void OnDetached()
		{

		}
	}
}

/*
 * Effect that lets the attached view, or its container when there is no control, receive clicks
 * and take focus in touch mode, while keeping it out of accessibility services. Detaching restores
 * all four settings.
 */
using Android.Content;
using Android.Views;
using Microsoft.Maui.Controls.Platform;
using Optional;

namespace Ralmetra.Droid.Renderers.Effects
{
	public class KeyboardDismissPlatformEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			(Control ?? Container)
				.SomeNotNull()
				.MatchSome(view =>
					{
						view.Clickable = true;
						view.Focusable = true;
						view.FocusableInTouchMode = true;
						view.ImportantForAccessibility = ImportantForAccessibility.No;
					}
				);
		}

		/// <summary>
		/// Undoes OnAttached in reverse order, with accessibility set back to Auto.
		/// </summary>
		protected override void OnDetached()
		{
			(Control ?? Container)
				.SomeNotNull()
				.MatchSome(view =>
					{
						view.ImportantForAccessibility = ImportantForAccessibility.Auto;
						view.FocusableInTouchMode = false;
						view.Focusable = false;
						view.Clickable = false;
					}
				);
		}
	}
}

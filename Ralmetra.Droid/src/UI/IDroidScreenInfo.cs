/*
 * Adds screen density in dpi and a handler that receives window insets.
 */
using Android.Views;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Droid.UI
{
	public interface IDroidScreenInfo : IScreenInfo
	{
		double DensityDpi { get; }

		bool OnApplyWindowInsets(WindowInsets insets);
	}
}

/*
 * Exposes the app's three typefaces as Typeface objects.
 */
using Android.Graphics;

namespace Ralmetra.Droid
{
	public interface IDroidTypefaceManager
	{
		Typeface MontserratBold { get; }

		Typeface MontserratSemiBold { get; }

		Typeface Roboto { get; }
	}
}

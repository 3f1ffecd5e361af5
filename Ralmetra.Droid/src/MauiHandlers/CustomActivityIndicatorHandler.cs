/*
 * Replaces the activity indicator's native view with a Material circular indicator at a fixed
 * progress of 75 when the indicator has its disable-animation flag set. The indicator's size is
 * the larger of the height and width requests, converted from dp to pixels; otherwise the default
 * platform view is used.
 */
using Android.Content;
using Android.Widget;
using Google.Android.Material.ProgressIndicator;
using Ralmetra.Extensions;
using Microsoft.Maui.Handlers;

namespace Ralmetra.Droid.MauiHandlers;

public class CustomActivityIndicatorHandler : ActivityIndicatorHandler
{
	protected override ProgressBar CreatePlatformView()
	{
		if (VirtualView is Microsoft.Maui.Controls.ActivityIndicator { } aIndicator &&
		    aIndicator.GetDisableAnimation())
		{
			CircularProgressIndicator loader = new CircularProgressIndicator(Context) { Progress = 75 };
			// Example: HeightRequest 48 and WidthRequest -1 (unset) give a size of 48 dp.
			if (aIndicator.HeightRequest > 0 || aIndicator.WidthRequest > 0)
			{
				loader.IndicatorSize = Context.DpToPixels((int)aIndicator.HeightRequest > aIndicator.WidthRequest
					                                          ? aIndicator.HeightRequest
					                                          : aIndicator.WidthRequest);
			}

			return loader;
		}

		return base.CreatePlatformView();
	}
}

/*
 * Builds the native scroll view with a themed context and style attribute, no overscroll effect
 * and outline clipping.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace Ralmetra.Droid.MauiHandlers;

public class CustomScrollViewHandler : ScrollViewHandler
{
	protected override MauiScrollView CreatePlatformView()
	{
		var scrollView = new MauiScrollView(new ContextThemeWrapper(MauiContext.Context, 2131820937), null, 2130904101)
		{
			OverScrollMode = OverScrollMode.Never,
			ClipToOutline = true
		};
		// Makes the content stretch to at least the viewport's size.
		scrollView.FillViewport = true;
		return scrollView;
	}
}

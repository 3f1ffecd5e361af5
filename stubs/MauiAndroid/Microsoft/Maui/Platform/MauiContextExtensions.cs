// Stand-in for the Android-only IMauiContext.Context of MAUI's net-android build: the Android
// context a MAUI context works in, taken from its services (the host registers its activity there).
using Android.Content;

namespace Microsoft.Maui.Platform
{
	public static class MauiContextExtensions
	{
		extension(IMauiContext mauiContext)
		{
			public Context Context => mauiContext?.Services?.GetService(typeof(Context)) as Context;
		}
	}
}

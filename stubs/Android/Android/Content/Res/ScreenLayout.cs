// Stand-in for Mono.Android's Android.Content.Res.ScreenLayout.
using System;

namespace Android.Content.Res
{
	[Flags]
	public enum ScreenLayout
	{
		SizeNormal = 2,
		SizeLarge = 3,
		SizeMask = 15,
	}
}

// Stand-in for Mono.Android's Android.App.StopForegroundFlags.
using System;

namespace Android.App
{
	[Flags]
	public enum StopForegroundFlags
	{
		Remove = 1,
		Detach = 2,
	}
}

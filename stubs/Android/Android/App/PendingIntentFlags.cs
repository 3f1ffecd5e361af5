// Stand-in for Mono.Android's Android.App.PendingIntentFlags.
using System;

namespace Android.App
{
	[Flags]
	public enum PendingIntentFlags
	{
		Mutable = 33554432,
		Immutable = 67108864,
		OneShot = 1073741824,
		NoCreate = 536870912,
		CancelCurrent = 268435456,
		UpdateCurrent = 134217728,
	}
}

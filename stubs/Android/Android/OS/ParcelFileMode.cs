// Stand-in for Mono.Android's Android.OS.ParcelFileMode.
using System;

namespace Android.OS
{
	[Flags]
	public enum ParcelFileMode
	{
		ReadOnly = 268435456,
		WriteOnly = 536870912,
		ReadWrite = 805306368,
		Create = 134217728,
		Truncate = 67108864,
		Append = 33554432,
	}
}

// Stand-in for Mono.Android's Android.Media.Browse.MediaItemFlags.
using System;

namespace Android.Media.Browse
{
	[Flags]
	public enum MediaItemFlags
	{
		Browsable = 1,
		Playable = 2,
	}
}

// Stand-in for Mono.Android's Android.Content.PM.ForegroundService: foreground service types.
using System;

namespace Android.Content.PM
{
	[Flags]
	public enum ForegroundService
	{
		TypeNone = 0,
		TypeDataSync = 1,
		TypeMediaPlayback = 2,
		TypePhoneCall = 4,
		TypeLocation = 8,
		TypeConnectedDevice = 16,
		TypeMediaProjection = 32,
		TypeCamera = 64,
		TypeMicrophone = 128,
	}
}

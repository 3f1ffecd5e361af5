// Stand-in for Mono.Android's Android.Content.Res.UiMode.
using System;

namespace Android.Content.Res
{
	[Flags]
	public enum UiMode
	{
		TypeUndefined = 0,
		TypeNormal = 1,
		TypeDesk = 2,
		TypeCar = 3,
		TypeTelevision = 4,
		TypeMask = 15,
		NightUndefined = 0,
		NightNo = 16,
		NightYes = 32,
		NightMask = 48,
	}
}

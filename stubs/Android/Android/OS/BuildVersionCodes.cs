// Stand-in for Mono.Android's Android.OS.BuildVersionCodes: API levels.
namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Base = 1,
		JellyBeanMr1 = 17,
		Kitkat = 19,
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		NMr1 = 25,
		O = 26,
		OMr1 = 27,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		SV2 = 32,
		Tiramisu = 33,
		UpsideDownCake = 34,
	}
}

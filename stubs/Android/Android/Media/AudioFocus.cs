// Stand-in for Mono.Android's Android.Media.AudioFocus.
namespace Android.Media
{
	public enum AudioFocus
	{
		Gain = 1,
		GainTransient = 2,
		GainTransientMayDuck = 3,
		GainTransientExclusive = 4,
		Loss = -1,
		LossTransient = -2,
		LossTransientCanDuck = -3,
		None = 0,
	}
}

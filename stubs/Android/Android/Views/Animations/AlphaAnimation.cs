// Stand-in for Mono.Android's Android.Views.Animations.AlphaAnimation: a fade between two alphas.
namespace Android.Views.Animations
{
	public partial class AlphaAnimation : Animation
	{
		public AlphaAnimation(float fromAlpha, float toAlpha)
		{
			FromAlpha = fromAlpha;
			ToAlpha = toAlpha;
		}

		public float FromAlpha { get; }
		public float ToAlpha { get; }
	}
}

// Stand-in for Mono.Android's Android.Views.Animations.AccelerateDecelerateInterpolator: Android's
// cosine ease-in-out curve.
using System;

namespace Android.Views.Animations
{
	public partial class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
	{
		public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0 + 0.5);
	}
}

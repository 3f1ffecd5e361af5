/*
 * Relays showcase animation callbacks as app-wide UI events: the end of the enter animation
 * publishes OnBoardingShown with the kind given at construction, a reset publishes
 * OnBoardingReset, and the exit end does nothing.
 */
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Droid.Showcase.Interfaces;
using static Ralmetra.Events.UiEvents;

namespace Ralmetra.Droid.Controls
{
	internal class AnimationListener : IAnimationListener
	{
		private readonly OnBoardingKind _onBoardingKind;

        public AnimationListener(OnBoardingKind onBoardingKind)
        {
			_onBoardingKind = onBoardingKind;
		}

		public void OnEnterAnimationEnd()
		{
			OnBoardingShown.Publish(_onBoardingKind);
		}

		public void OnExitAnimationEnd()
		{
		}

		public void OnReset()
		{
			OnBoardingReset.Publish();
		}
	}
}

using System.Reactive.Linq;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Player
{
    /// <summary>
    /// A while after the player shows, points the user once at the time left to play (the label
    /// that switches between chapter and book time), if the hint was not shown before and the
    /// label is on screen.
    /// </summary>
    public class PlayerOnBoardingService : ViewOnBoardingService, IPlayerOnBoardingService
    {
        public PlayerOnBoardingService(IContainer container, IPlayerOnBoardingTarget onBoardingTarget, TimeSpan delay)
            : base(container)
        {
            if (onBoardingTarget is null)
            {
                throw new ArgumentNullException(nameof(onBoardingTarget));
            }
            Pending.Disposable = Observable.Timer(delay)
                .ObserveOnUI()
                .Where(_ => OnBoardingService.CanShowOnBoarding(OnBoardingKind.PlayerLeftToPlay))
                .Subscribe(_ => onBoardingTarget.LeftToPlayView.MatchSome(OnBoardingService.ShowOnBoardingPlayerLeftToPlay));
        }
    }
}

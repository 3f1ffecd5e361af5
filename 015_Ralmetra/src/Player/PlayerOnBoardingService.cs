using System.Reactive.Disposables;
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
    public class PlayerOnBoardingService : IPlayerOnBoardingService
    {
        private readonly IOnBoardingService _onBoardingService;
        private readonly SerialDisposable _pending = new SerialDisposable();

        public PlayerOnBoardingService(IContainer container, IPlayerOnBoardingTarget onBoardingTarget, TimeSpan delay)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            if (onBoardingTarget is null)
            {
                throw new ArgumentNullException(nameof(onBoardingTarget));
            }
            _onBoardingService = container.Resolve<IOnBoardingService>();
            _pending.Disposable = Observable.Timer(delay)
                .ObserveOnUI()
                .Where(_ => _onBoardingService.CanShowOnBoarding(OnBoardingKind.PlayerLeftToPlay))
                .Subscribe(_ => onBoardingTarget.LeftToPlayView.MatchSome(_onBoardingService.ShowOnBoardingPlayerLeftToPlay));
        }

        public bool TryDisableHandlingEvent()
        {
            if (_onBoardingService.IsVisible())
            {
                _onBoardingService.HideCurrent();
                return false;
            }
            _pending.Disposable = Disposable.Empty;
            return true;
        }

        public void Dispose()
        {
            _pending.Dispose();
        }
    }
}

using System.Reactive.Linq;
using Ralmetra.Controls;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Options
{
    /// <summary>
    /// A while after a title's options show, points the user once at one of its options not pointed
    /// at before (as the platform's onboarding service keeps them) whose row is on screen: sharing,
    /// else rating, else opening the title in the catalogue.
    /// </summary>
    public class PublicationOptionsOnBoardingService : ViewOnBoardingService, IPublicationOptionsOnBoardingService
    {
        private readonly IPublicationOptionsOnBoardingTarget _onBoardingTarget;

        public PublicationOptionsOnBoardingService(IContainer container, IPublicationOptionsOnBoardingTarget onBoardingTarget, TimeSpan delay)
            : base(container)
        {
            _onBoardingTarget = onBoardingTarget ?? throw new ArgumentNullException(nameof(onBoardingTarget));
            Pending.Disposable = Observable.Timer(delay)
                .ObserveOnUI()
                .Where(_ => !OnBoardingService.IsVisible())
                .Subscribe(_ => NextHint().MatchSome(show => show()));
        }

        public bool WillShowOnBoarding => NextHint().HasValue;

        private Option<Action> NextHint() =>
            Hint(_onBoardingTarget.ShareView, OnBoardingKind.ShareOption, OnBoardingService.ShowOnBoardingShareOption)
                .Else(() => Hint(_onBoardingTarget.RateView, OnBoardingKind.RatePublication, OnBoardingService.ShowOnBoardingRatePublication))
                .Else(() => Hint(_onBoardingTarget.OpenInCatalogueView, OnBoardingKind.OpenInCatalogue, OnBoardingService.ShowOnBoardingOpenInCatalogue));

        private Option<Action> Hint(Option<IViewWrapper> target, OnBoardingKind kind, Action<IViewWrapper> show) =>
            target.Filter(view => view.IsVisible && OnBoardingService.CanShowOnBoarding(kind))
                .Map<Action>(view => () => show(view));
    }
}

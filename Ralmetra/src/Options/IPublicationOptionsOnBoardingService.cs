/*
 * Onboarding for publication options. The service reports whether onboarding will show, and a
 * target supplies optional share, rate and open-in-catalogue views.
 */
using Ralmetra.Controls;
using Optional;

namespace Ralmetra.Options
{
    public interface IPublicationOptionsOnBoardingService : IViewOnBoardingService, IDisposable
    {
        bool WillShowOnBoarding { get; }
    }

    public interface IPublicationOptionsOnBoardingTarget
    {
        Option<IViewWrapper> ShareView { get; }

        Option<IViewWrapper> RateView { get; }

        Option<IViewWrapper> OpenInCatalogueView { get; }
    }
}

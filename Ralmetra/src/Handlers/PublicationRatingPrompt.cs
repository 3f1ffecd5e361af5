using System;
using Ralmetra.Car;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// The player's own request for a rating of a listened-through publication (AudioEndedHandler,
    /// PlayerResumeHandler): asked only while no car interface is connected and no dialog or
    /// onboarding hint is up, and only of a publication that may be auto-rated (not rated yet, not
    /// asked before, not a sample, local-only or manual title). The publication is marked as asked
    /// before the rating view opens, so the request comes once.
    /// </summary>
    internal static class PublicationRatingPrompt
    {
        public static void ShowIfAllowed(IContainer container, Guid publicationId)
        {
            if (container.Resolve<ICarAvailabilityService>().IsCarInterfaceConnected)
            {
                return;
            }

            var dialogService = container.Resolve<INativeDialogService>();
            if (dialogService.IsShowingDialog || container.Resolve<IOnBoardingService>().IsVisible())
            {
                return;
            }

            var shouldAsk = container.Resolve<IRealmFactory>().UseRepository<IPublicationRepository, bool>(repository =>
                repository.GetPublicationById(publicationId)
                    .Filter(publication => publication.CanBeAutoRated())
                    .Map(publication =>
                    {
                        publication.SetRatingWasShown();
                        return true;
                    })
                    .ValueOr(false));
            if (shouldAsk)
            {
                dialogService.ShowPublicationRatingView(publicationId, Constants.Views.PlayerView).Subscribe();
            }
        }
    }
}

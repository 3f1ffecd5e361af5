using System;
using System.Reactive.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Realms;

namespace Ralmetra.Dashboard;

/// <summary>
/// The dashboard header: today's reading time when there is some, else this week's; with no
/// reading this week, a reminder when the shelf holds books and a prompt to choose books when it
/// is empty. A logged-out user's shelf holds only the books on the device.
/// </summary>
public class HeaderStatsService : IHeaderStatsService
{
    private readonly IContainer _container;

    public HeaderStatsService(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
    }

    public IObservable<(string title, string value)> LoadInfo()
    {
        return Observable.Defer(() => Observable.Return(WithRealm(realm =>
        {
            var timeStats = _container.Resolve<ITimeStatsService>();
            var todayMinutes = timeStats.TodaySessionsLengthInMinutes();
            if (todayMinutes > 0)
            {
                return (StringResources.TodayReading, FormatMinutes(todayMinutes));
            }

            var weekMinutes = timeStats.WeekSessionsLengthInMinutes();
            if (weekMinutes > 0)
            {
                return (StringResources.WeeklyReading, FormatMinutes(weekMinutes));
            }

            return HasBooks(realm)
                ? (StringResources.DustOnShelves, StringResources.FindTimeToRead)
                : (StringResources.ShelfIsEmpty, StringResources.ChooseBooks);
        })));
    }

    /// <summary>
    /// With no book on the shelf, tapping the header value leads to the catalogue.
    /// </summary>
    public bool ShouldOpenCatalogOnValueTapped()
    {
        return WithRealm(realm => !Publications(realm).AreThereAnyPublications());
    }

    private bool HasBooks(Realm realm)
    {
        var publications = Publications(realm);
        var isUserLoggedIn = _container.Resolve<IRealmFactory>().GetRealmRepository<ISettingsRepository>(realm).AppConfig.IsUserLoggedIn;
        return isUserLoggedIn
            ? publications.AreThereAnyPublications() || publications.HasAnyLocal()
            : publications.HasAnyLocal();
    }

    private IPublicationRepository Publications(Realm realm) =>
        _container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRepository>(realm);

    private T WithRealm<T>(Func<Realm, T> action) => _container.Resolve<IRealmFactory>().WithRealm(action);

    private static string FormatMinutes(int minutes) => $"{minutes} {StringResources.MinutesShort}";
}

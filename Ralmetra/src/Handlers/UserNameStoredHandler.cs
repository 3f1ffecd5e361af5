/*
 * Passes the stored user name to Sentry and, depending on the platform, to Crashlytics, or calls
 * the key provider instead.
 */
namespace Ralmetra.Handlers
{
    using Ralmetra.Crashlytics;
    using Ralmetra.Log;
    using Ralmetra.Mobile.Common;
    using Ralmetra.Mobile.Db.DataAccess;
    using Ralmetra.Mobile.Db.Events;
    using Ralmetra.Mobile.IoC;

    public class UserNameStoredHandler : ISingleEventHandler<AppConfigEvents.UserNameStored>
    {
        void ISingleEventHandler<AppConfigEvents.UserNameStored>.Handle(AppConfigEvents.UserNameStored @event)
        {
            Handle(@event);
        }

        public void Handle(object @event)
        {
            // An event without a user name falls back to Consts.AnonymousUserName. A payload of
            // another type makes the cast throw.
            var userName = ((AppConfigEvents.UserNameStored)@event).UserName.ValueOr(Consts.AnonymousUserName);

            SentryLogService.SetUserId(userName);

            // Crashlytics gets the id only when IPlatformInfo reports IsDroid. Every other
            // platform calls ProvideKey(true) and does not pass on the user id.
            if (IoCContainer.Instance.Resolve<IPlatformInfo>().IsDroid)
            {
                IoCContainer.Instance.Resolve<ICrashlyticsClient>().SetUserId(userName);
            }
            else
            {
                IoCContainer.Instance.Resolve<IKeyProvider>().ProvideKey(true);
            }
        }
    }
}

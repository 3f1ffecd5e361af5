/*
 * On logout, this handler resets the crash-report user id to the anonymous name and shows a
 * logged-out toast on the UI thread. The dialog service and the Android flag are resolved once in
 * the constructor from the given container. The Crashlytics client is resolved from the global
 * container on each logout.
 */
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Crashlytics;
using Ralmetra.Dialogs;
using Ralmetra.Log;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Common;
using static Ralmetra.Mobile.Common.Events.DomainEvents;
using Ralmetra.Mobile.IoC;
using static Ralmetra.Mobile.Common.Consts;

namespace Ralmetra.Handlers
{
    public class UserLoggedOutHandler : ISingleEventHandler<UserLoggedOut>
    {
        private readonly IDialogService _dialogService;
        private readonly bool _isDroid;

        public UserLoggedOutHandler(IContainer container)
        {
            _dialogService = container.Resolve<IDialogService>();
            var platformInfo = container.Resolve<IPlatformInfo>();

            _isDroid = platformInfo.IsDroid;
        }

        void ISingleEventHandler<UserLoggedOut>.Handle(UserLoggedOut @event)
        {
            // The typed handler forwards to the untyped Handle. That method never casts or reads
            // the event, so any object, including null, is accepted.
            Handle(@event);
        }
        public void Handle(object @event)
        {
            // The crash report identity goes back to anonymous on logout. Crashlytics is updated
            // only on Android.
            SentryLogService.SetUserId(AnonymousUserName);

            if (_isDroid)
            {
                IoCContainer.Instance.Resolve<ICrashlyticsClient>().SetUserId(AnonymousUserName);
            }

            // The toast must be shown on the UI thread.
            ObservableFactory.CreateUnit(() =>
            {
                _dialogService.ShowToast(StringResources.UserLoggedOut);
            }).RunInUI().Subscribe();
        }
    }
}

/*
 * Reapplies the app theme whenever the theme mode setting changes.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using static Ralmetra.Events.AppEvents;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Theme;

namespace Ralmetra.Handlers
{
    using static EventsHub;

    public class ThemeModeChangedHandler : ISingleEventHandler<AccountSettingsEvents.ThemeModeChanged>
    {
        void ISingleEventHandler<AccountSettingsEvents.ThemeModeChanged>.Handle(
            AccountSettingsEvents.ThemeModeChanged @event)
        {
            Handle(@event);
        }

        public void Handle(object @event)
        {
            // A null event throws. Otherwise the event's content is not used, because the theme is
            // read from settings.
            if (@event is null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            // Reading settings and applying the theme both happen inside the work scheduled with
            // RunInUI; the empty Subscribe starts it.
            ObservableFactory.CreateUnit(() =>
            {
                var themeMode = IoCContainer.Instance.Resolve<ISettingsReader>()
                    .GetSettings<Mobile.Common.Data.UITheme>(s => s.Theme);

                Theme.AppTheme.ThemeFor(themeMode);
            }).RunInUI().Subscribe();
        }
    }
}

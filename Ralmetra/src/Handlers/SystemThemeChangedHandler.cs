/*
 * When the system theme changes, applies it only if the user's theme setting is SystemDefault.
 */
using Ralmetra.Events.RuntimeEvents;
using Ralmetra.Extensions;
using Ralmetra.Theme;

namespace Ralmetra.Handlers
{
    public class SystemThemeChangedHandler : ISingleEventHandler<SystemThemeChanged>
    {
        void ISingleEventHandler<SystemThemeChanged>.Handle(SystemThemeChanged @event)
        {
            Handle(@event);
        }
        public void Handle(object @event)
        {
            // The direct cast throws InvalidCastException for any other event type.
            var systemThemeChanged = (SystemThemeChanged)@event;
            var systemTheme = systemThemeChanged.SystemTheme;
            // With an explicit theme chosen in settings, system changes are ignored.
            if (UIThemeExtensions.FromSettingsOrDefault() == Mobile.Common.Data.UITheme.SystemDefault)
                Theme.AppTheme.ThemeFromSystemUi(systemTheme);
        }
    }
}

/*
 * Defines a single shared ThemeModeChanged event with a private constructor, so Publish always
 * sends that one instance through EventsHub.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Db.Events
{
    public static class AccountSettingsEvents
    {
        public class ThemeModeChanged
        {
            private ThemeModeChanged()
            {
            }

            public static void Publish()
                => EventsHub.Publish(Instance);

            private static readonly ThemeModeChanged Instance = new ThemeModeChanged();
        }
    }
}

using Microsoft.Maui.ApplicationModel;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events.RuntimeEvents
{
    /// <summary>
    /// The device's light/dark theme changed (the platform reports it from its configuration).
    /// </summary>
    public class SystemThemeChanged
    {
        private static readonly object LastThemeLock = new object();
        private static AppTheme? _lastTheme;

        private SystemThemeChanged(AppTheme systemTheme)
        {
            SystemTheme = systemTheme;
        }

        public AppTheme SystemTheme { get; }

        /// <summary>
        /// Publishes only when the theme differs from the one published last (the platform reports
        /// every configuration change, most of them with the same theme).
        /// </summary>
        public static void PublishIfChanged(AppTheme systemTheme)
        {
            lock (LastThemeLock)
            {
                if (_lastTheme == systemTheme)
                {
                    return;
                }

                _lastTheme = systemTheme;
            }

            EventsHub.Publish(new SystemThemeChanged(systemTheme));
        }
    }
}

using Optional;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Theme;

namespace Ralmetra.Events
{
    /// <summary>
    /// Messages of the settings, legal information and status bar: the settings or legal
    /// information screen was closed, the Kindle configuration was asked for from the settings,
    /// the choose-presentation-mode dialog asks to close, and the status bar style a screen wants (one style per theme).
    /// </summary>
    public static partial class UiEvents
    {
        public class AppSettingsClosed
        {
            private static readonly AppSettingsClosed Instance = new();

            private AppSettingsClosed()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class LegalInfoClosed
        {
            private static readonly LegalInfoClosed Instance = new();

            private LegalInfoClosed()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class KindleConfigRequested
        {
            private static readonly KindleConfigRequested Instance = new();

            private KindleConfigRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The choose-presentation-mode dialog asks to be closed with the mode chosen (None: closed
        /// without a choice).
        /// </summary>
        public class ChoosePresentationModeViewCloseRequested
        {
            private ChoosePresentationModeViewCloseRequested(Option<Mobile.Common.Data.PresentationMode> result)
            {
                Result = result;
            }

            public Option<Mobile.Common.Data.PresentationMode> Result { get; }

            public static void Publish(Option<Mobile.Common.Data.PresentationMode> result) =>
                EventsHub.Publish(new ChoosePresentationModeViewCloseRequested(result));
        }

        public class StatusBarStyleRequested
        {
            private StatusBarStyleRequested(StatusBarStyle styleForLightTheme, StatusBarStyle styleForDarkTheme)
            {
                StyleForLightTheme = styleForLightTheme;
                StyleForDarkTheme = styleForDarkTheme;
            }

            public StatusBarStyle StyleForLightTheme { get; }

            public StatusBarStyle StyleForDarkTheme { get; }

            /// <summary>
            /// A light bar on the light theme, a dark one on the dark theme.
            /// </summary>
            public static StatusBarStyleRequested AppThemeConsistentStatusBar() => new(StatusBarStyle.Light, StatusBarStyle.Dark);

            /// <summary>
            /// A dark bar whatever the theme, for screens with a dark top.
            /// </summary>
            public static StatusBarStyleRequested AlwaysDarkStatusBar() => new(StatusBarStyle.Dark, StatusBarStyle.Dark);
        }
    }
}

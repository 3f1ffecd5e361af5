/*
 * Maps the device's Java default locale to a .NET culture and applies it to the current thread.
 * Only the language part is checked: Polish, German and Chinese map to fixed regional cultures,
 * and every other language falls back to en-GB. SetLocale changes both thread cultures and
 * notifies listeners only when the mapped culture differs from the last one it applied.
 */
using System;
using System.Globalization;
using System.Threading;
using Ralmetra.Mobile.Localization;
using Java.Util;
using Locale = Java.Util.Locale;

namespace Ralmetra.AudioServices
{
    /// <summary>
    /// Default localization class / for android
    /// currently this supports:
    /// English Great Britain - default
    /// Polish, German and Chinese - if the device locale uses that language
    /// </summary>
    public class AndroidLocalize : BaseLocalize
    {
        private const string DefaultLocale = "en-GB";

	    /// <summary>
	    /// The last culture applied by SetLocale, null until the first change.
	    /// </summary>
	    private CultureInfo _lastLocale;

        private CultureInfo GetCultureInfoFromJavaLocale(Locale locale)
        {
            // Java locale strings use underscores. For example, de_AT becomes de-at, whose first
            // part, de, selects de-DE.
            var localeStr = locale.ToString().ToLower();
            localeStr = localeStr.Replace("_", "-");
            string[] parts = localeStr.Split('-');

            var culture = DefaultLocale;
            if (parts[0].Length > 0)
            {
                switch (parts[0])
                {
                    case "pl":
                        culture = "pl-PL";
                        break;
                    case "de":
                        culture = "de-DE";
                        break;
                    case "zh":
                        culture = "zh-CN";
                        break;
                }
            }

            return new CultureInfo(culture);
        }

        public override CultureInfo GetCurrentCultureInfo()
        {
            var locale = Locale.Default;
            return GetCultureInfoFromJavaLocale(locale);
        }

        public override void SetLocale()
        {
            var locale = Locale.Default;

            var localeCulture = GetCultureInfoFromJavaLocale(locale);
            if (localeCulture != null)
            {
                // Comparing with the last applied culture keeps repeated calls from raising a
                // change notification when nothing has changed.
                if (_lastLocale == null || !_lastLocale.Equals(localeCulture))
                {
                    _lastLocale = localeCulture;
                    Thread.CurrentThread.CurrentCulture = localeCulture;
                    Thread.CurrentThread.CurrentUICulture = localeCulture;
                    NotifyLocaleChange();
                }
            }
        }
    }
}

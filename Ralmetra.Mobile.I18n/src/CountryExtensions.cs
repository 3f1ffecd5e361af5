/*
 * Maps a country to its display name from the string resources. Unknown, and any value outside the
 * enum, fall back to the unknown-country text.
 */
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Mobile.I18n
{
    public static class CountryExtensions
    {
        public static string LocalizedName(this Country country)
        {
            switch (country)
            {
                case Country.Poland:
                    return StringResources.CountryNameLocalizedPoland;
                case Country.Germany:
                    return StringResources.CountryNameLocalizedGermany;
                case Country.Unknown:
                    return StringResources.CountryNameUnknown;
                default:
                    return StringResources.CountryNameUnknown;
            }
        }
    }
}

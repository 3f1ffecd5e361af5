/*
 * Converts between two-letter ISO country codes and the Country enum through one static map, which
 * the static constructor fills with DE and PL only. Lookups upper-case the input, so "pl" resolves
 * to Poland. Anything unmapped becomes Unknown, or None through FromIsoCode. AvailableCountries
 * lists the countries offered for selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Optional;

namespace Ralmetra.Mobile.I18n
{
    public static class CountryConvert
    {
        public static IEnumerable<Country> AvailableCountries { get; }

        private const string CountryISOAustria = "AT";
        private const string CountryISOGermany = "DE";
        private const string CountryISOPoland = "PL";
        private const string CountryISOSwitzerland = "CH";

        private static readonly Dictionary<string, Country> _isoCountryMap;

        public static Country FromISOCode(string isoCode)
        {
            if (string.IsNullOrEmpty(isoCode))
            {
                return Country.Unknown;
            }

            // The map keys are upper case, so "de" is normalised to "DE" and maps to Germany.
            string iso = isoCode.ToUpper();

            if (_isoCountryMap.Keys.Contains(iso))
            {
                return _isoCountryMap[iso];
            }
            return Country.Unknown;
        }

        public static string ToISOCode(Country country)
        {
            // The reverse lookup scans the keys for a matching value. Unknown has no key, so First
            // throws InvalidOperationException for it.
            return _isoCountryMap.Keys.First(k => _isoCountryMap[k] == country);
        }

        /// <summary>
        /// None for an empty or unmapped code.
        /// </summary>
        public static Option<Country> FromIsoCode(string isoCode) => FromISOCode(isoCode).SomeWhen(c => c != Country.Unknown);

        public static string ToIsoCode(this Country country) => ToISOCode(country);

        /// <summary>The culture of the country's language: pl-PL or de-DE.</summary>
        public static CultureInfo ToCultureInfo(this Country country) => new CultureInfo($"{country.ToIsoCode().ToLowerInvariant()}-{country.ToIsoCode()}");

        static CountryConvert()
        {
            // The order of this list sets the order of the items in ChangeCountryViewModel's list.
            AvailableCountries = new List<Country>
            {
                Country.Poland,
                Country.Germany
            };

            _isoCountryMap = new Dictionary<string, Country>
            {
                { CountryISOGermany, Country.Germany },
                { CountryISOPoland, Country.Poland },
            };
        }
    }
}

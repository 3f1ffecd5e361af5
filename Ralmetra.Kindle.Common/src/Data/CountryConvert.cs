using System;
using System.Globalization;
using Optional;

namespace Ralmetra.Kindle.Common.Data
{
    public static class CountryConvert
    {
        private const string PolandIsoCode = "PL";
        private const string GermanyIsoCode = "DE";

        /// <summary>Country of an ISO code (country or language code, any case); None for others.</summary>
        public static Option<Country> FromIsoCode(string isoCode)
        {
            switch (isoCode?.Trim().ToUpperInvariant())
            {
                case PolandIsoCode:
                    return Country.Poland.Some();
                case GermanyIsoCode:
                    return Country.Germany.Some();
                default:
                    return Option.None<Country>();
            }
        }

        public static string ToIsoCode(this Country country)
        {
            switch (country)
            {
                case Country.Poland:
                    return PolandIsoCode;
                case Country.Germany:
                    return GermanyIsoCode;
                default:
                    throw new ArgumentOutOfRangeException(nameof(country));
            }
        }

        /// <summary>The culture of the country's language: pl-PL or de-DE.</summary>
        public static CultureInfo ToCultureInfo(this Country country) => new CultureInfo($"{country.ToIsoCode().ToLowerInvariant()}-{country.ToIsoCode()}");
    }
}

/*
 * Supplies the country service with a language code taken from the user's macOS language
 * preferences.
 */
using System.Linq;
using Foundation;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Sync;
using Optional;

namespace Ralmetra.Kindle.OSX.Sync
{
    public class MacCountryService : CountryService
    {
        public MacCountryService(IConnectionFactory connectionFactory, IKindleDatabase database) : 
            base(connectionFactory, database)
        {
        }

        /// <summary>
        /// Walks the preferred languages in order and returns the first language code that
        /// CountryConvert.FromIsoCode recognises, or an empty string when none does or the list is
        /// empty.
        /// </summary>
        protected override string IsoLanguageCode => NSLocale.PreferredLanguages
            .Select(NSLocale.FromLocaleIdentifier)
            .Select(x => x.LanguageCode)
            .FirstOrDefault(x => CountryConvert.FromIsoCode(x)
                .Map(_ => true).ValueOr(false))
            .SomeNotNull().ValueOr(string.Empty);
    }
}

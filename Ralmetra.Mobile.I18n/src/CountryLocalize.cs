/*
 * Rewrites known links in text to their per-country equivalents. The constructor builds a fixed
 * table that maps each source link to a target link per country, and GetLocalizedText delegates to
 * ReplaceLinks. Text that contains no known link comes back unchanged. So does text for a country
 * with no entry, such as Unknown.
 */
using System.Collections.Generic;

namespace Ralmetra.Mobile.I18n
{
    public interface ICountryLocalize
    {
        string GetLocalizedText(Country country, string text);
    }

    public class CountryLocalize : ICountryLocalize
    {
        private readonly Dictionary<string, Dictionary<Country, string>> _linksDictionary;

        private string ReplaceLinks(Country country, string text)
        {
            // Only the first matching key is replaced, though every occurrence of it is replaced,
            // as string.Replace does. The method returns at once, so a second, different link in
            // the same text stays as it is. Dictionary enumeration order decides which link wins
            // when several are present.
            foreach (var link in _linksDictionary.Keys)
            {
                // A link that appears in the text but has no target for this country is skipped,
                // and the search moves on to the next key.
                if (text.Contains(link) && _linksDictionary[link].ContainsKey(country))
                {
                    return text.Replace(link, _linksDictionary[link][country]);
                }
            }

            return text;
        }

        public string GetLocalizedText(Country country, string text)
        {
            return ReplaceLinks(country, text);
        }

        public CountryLocalize()
        {
            // Several source links map to the same terms page for each country, so different
            // inputs can give identical output.
            _linksDictionary = new Dictionary<string, Dictionary<Country, string>>
            {
                {
                    "http://www.ebookstore.example/pl/regulamin/", new Dictionary<Country, string>
                    {
                        {Country.Poland, "http://pl.ebookstore.example/regulamin/"},
                        {Country.Germany, "http://de.ebookstore.example/nutzungsbedingungen/"}
                    }
                },
                {
                    "http://www.ebookstore.example/Content/files/mybox-ipk21.pdf", new Dictionary<Country, string>
                    {
                        {Country.Poland, "http://pl.ebookstore.example/regulamin/"},
                        {Country.Germany, "http://de.ebookstore.example/nutzungsbedingungen/"}
                    }
                },
                {
                    "http://www.ebookstore.example/pl/pobierz-aplikacje/", new Dictionary<Country, string>
                    {
                        {Country.Poland, "http://pl.ebookstore.example/pobierz-aplikacje/"},
                        {Country.Germany, "http://de.ebookstore.example/app-herunterladen/"}
                    }
                },
                {
                    "https://www.ebookstore.example/Content/files/klub-mola-ksiazkowego-regulamin.pdf", new Dictionary<Country, string>
                    {
                        {Country.Poland, "http://pl.ebookstore.example/regulamin/"},
                        {Country.Germany, "http://de.ebookstore.example/nutzungsbedingungen/"}
                    }
                },
                {
                    "http://www.ebookstore.example/pl/konto/ustawienia/moje-konto/", new Dictionary<Country, string>
                    {
                        {Country.Poland, "http://pl.ebookstore.example/konto/ustawienia/#box_doladuj"},
                        {Country.Germany, "http://de.ebookstore.example/konto/einstellungen/#box_aufladen"}
                    }
                }
            };
        }
    }
}

/*
 * Pairs a country with its display name for listing in a country picker.
 */
namespace Ralmetra.Mobile.I18n
{
    public class CountryListItem
    {
        public CountryListItem(string name, Country country)
        {
            Name = name;
            Country = country;
        }

        public string Name { get; }

        public Country Country { get; }
    }
}

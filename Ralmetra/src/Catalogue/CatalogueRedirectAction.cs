/*
 * Where a catalogue redirect leads: a book page, the main page or a URL.
 */
namespace Ralmetra.Catalogue;

public enum CatalogueRedirectAction
{
    BookPage,
    MainPage,
    UrlAddress
}

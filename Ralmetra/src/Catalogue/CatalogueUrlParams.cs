/*
 * Parameter names for catalogue URLs: a redirect and the ebook and audiobook ids.
 */
namespace Ralmetra.Catalogue;

public static class CatalogueUrlParams
{
    public const string Redirect = "redirect";
    public const string EbookId = "ebookId";
    public const string AudiobookId = "audiobookId";
}

/*
 * Supplies embedded assets: jQuery and paging script text with their lengths, paging style,
 * default cover and empty-chapter text, and base64 images for defaults, the loader and selection
 * pointers.
 */
namespace Ralmetra.Core.Epub.Reader
{
    public interface IStaticResourcesProvider
    {
        string GetJQuery();
        int GetJQueryLength();
        string GetPagingScript();
        int GetPagingScriptLength();
        string GetPagingStyle(string uniqueClassName);
        string GetDefaultCoverHtml(string coverSrc);
        string GetNoChapterContentText();
        string GetDefaultImageBase64();
        string GetLoaderImageBase64();
        string GetSelectionPointerStartBase64();
        string GetSelectionPointerEndBase64();

        bool HasSameSelectionPointers { get; }
    }
}

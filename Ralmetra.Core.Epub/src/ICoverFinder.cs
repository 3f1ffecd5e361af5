namespace Ralmetra.Core.Epub
{
    public interface ICoverFinder
    {
        /// <summary>
        /// Look for an item in the Epub file manifest that corresponds to the cover page of the book.
        /// </summary>
        /// <param name="coverImage">The image of the cover, if defined</param>
        /// <returns>Item of the first html page or NULL if not found.</returns>
        /// <remarks>The cover page is defined with the following look up order:
        /// 1. First element in the spine around the TOC contents.
        /// 2. The element indicated by a meta tag named CoverItem.
        /// 3. An element in the guide array of type cover.
        /// 4. An element in the onemanfest defined with the cover as part of their identifier.</remarks>
        ContentItem FindCoverHtml(out ContentItem coverImage);

        /// <summary>
        /// Look for an item in the Epub file manifest that corresponds to the cover image if any.
        /// </summary>
        /// <returns>Item with the image of the cover or null if not found.</returns>
        /// <remarks>The cover image is defined with the following look up order:
        /// 1. An element in the onemanfest defined with the cover as part of their identifier.
        /// 2. An element with related to the cover within the image array.
        /// </remarks>
        ContentItem FindCover();
    }
}

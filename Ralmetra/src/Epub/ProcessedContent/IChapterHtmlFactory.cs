/*
 * Builds the HTML string for one processed chapter chunk from load settings and the chapter's
 * content parts. The alias makes HtmlLoadSettings mean the type in the ProcessedContent namespace.
 */
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Viewer;
using HtmlLoadSettings = Ralmetra.Epub.ProcessedContent.HtmlLoadSettings;

namespace Ralmetra.Epub.ProcessedContent
{
    public interface IChapterHtmlFactory
    {
        string HtmlContent(HtmlLoadSettings loadSettings, Core.Epub.Reader.Container.HtmlContentParts contentParts, ProcessedChapterChunk chunk);
    }
}

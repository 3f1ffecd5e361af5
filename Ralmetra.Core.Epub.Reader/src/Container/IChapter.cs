/*
 * Contract for one chapter of a book. It exposes the title, spine index, size and zip path, and
 * gives access to the raw content. It also links to the previous and next file chapters, to the
 * parent and to any child chapters.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public interface IChapter
    {
        String Title { get; }
        IChapter GetNextFileChapter();
        IChapter GetPrevFileChapter();

        /// <summary>
        /// Supole to discard name part in href
        /// </summary>
        Boolean HasSameHref(String href);
        String Href { get; }
        Int32 SpineIndex { get; }
        Int64 Size { get; }
        String ZipPath { get; }
        Boolean IsLast { get; }
        Boolean IsFirst { get; }
        String Anchor { get; }
        String GetRawContent();
        IChapter[] GetChildren();
        IChapter Parent { get; }
        Boolean IsAnchorChild { get; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// An opened EPUB book. It must be disposed to release its resources.
    /// </summary>
    public interface IEpubContainer : IDisposable
    {
        /// <summary>
        /// Pyramid of chapters and structure navigation in general
        /// </summary>
        EpubStructure Structure { get; }

        /// <summary>
        /// Languages in OPF file in case it's necessary to react on book's main language
        /// </summary>
        List<String> OpfLanguages { get; }

        /// <summary>
        /// This is actually cache dir for the book. May be replaced with non-file based version
        /// in the future.
        /// </summary>
        IBookData Issue { get; }

        /// <summary>
        /// Parsewd ncx (usually toc.ncx) items
        /// </summary>
        TocItem[] RawNcx { get; }

        /// <summary>
        /// Gets the path to the root of zip content
        /// </summary>
        String OPSDir { get; }

        #region simple methods

        /// <summary>
        /// Chapter from the toc (must have been requested before!)
        /// </summary>
        IChapter GetChapterByHref(String href);

        /// <summary>
        /// Sets the wrapper that processes chapter html.
        /// </summary>
        void SetHtmlProcessor(IChapterHtmlWrapper processor);

        ICoverFinder CreateCoverRetriever();

        IChapter[] GetToc();
        String GetTocFilePath();
        String GetOpfFilePath();

        /// <summary>
        /// Item in the spine as a chapter
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        IChapter GetChapterForSpineIdx(int idx);
        ContentItem GetItemByRelativePath(IChapter chapter, String relPath);

        IChapter GetChapterByZipPath(String path);
        IChapter GetChapterByRelativePath(IChapter chapter, String relPath);

        /// <summary>
        /// Gets the content item directly from the manifect or a zip path. If the item is not in manifest,
        /// but the file exists in the book, a new Item is created on-the-fly. Whether or not
        /// it will tell the truth about the media type and size is debatable.
        /// </summary>
        ContentItem GetContentItem(String zipPath);

        byte[] GetContent(String zipPath);

        /// <summary>
        /// Gets just the length of content from zip file without getting the contents. This could influence the performance
        /// in some cases.
        /// </summary>
        Int64 GetContentLength(String zipPath); 

        Stream GetContentStream(String zipPath);


        /// <summary>
        /// Gives the percent through the book for a character offset within a chapter.
        /// </summary>
        int GetPercentForPosition(IChapter chapter, int offsetInChapter);


        #endregion
    }
}

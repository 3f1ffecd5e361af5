using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// A chapter as the standard chapter processor leaves it: its HTML in three parts (html and
    /// head, body tag with the wrapped words, closing tags), the chapter it came from and how
    /// many word positions it holds.
    /// </summary>
    public class SimpleProcessedChapter
    {
        public SimpleProcessedChapter(HtmlContentParts contentParts, IChapter sourceChapter, int totalWordsCount)
        {
            ContentParts = contentParts ?? throw new ArgumentNullException(nameof(contentParts));
            SourceChapter = sourceChapter ?? throw new ArgumentNullException(nameof(sourceChapter));
            TotalWordsCount = totalWordsCount;
        }

        public HtmlContentParts ContentParts { get; }
        public IChapter SourceChapter { get; }
        public int TotalWordsCount { get; }
    }
}

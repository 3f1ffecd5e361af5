using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Epub;

/// <summary>
/// One place in the book where the searched text stands: the chapter, the file position of the
/// word the match starts in (as the reader's word wrappers give it), the text found (soft hyphens
/// left out), its length in the chapter's text (soft hyphens counted) and the percent of the book.
/// </summary>
public class EpubSearchResult
{
    public EpubSearchResult(IChapter chapter, string chapterTitle, int filePosition, string foundPhrase, int length, double percent)
    {
        Chapter = chapter ?? throw new ArgumentNullException(nameof(chapter));
        ChapterTitle = chapterTitle;
        FilePosition = filePosition;
        FoundPhrase = foundPhrase ?? throw new ArgumentNullException(nameof(foundPhrase));
        Length = length;
        Percent = percent;
    }

    public IChapter Chapter { get; }

    public string ChapterTitle { get; }

    public int FilePosition { get; }

    public string FoundPhrase { get; }

    public int Length { get; }

    public double Percent { get; }
}

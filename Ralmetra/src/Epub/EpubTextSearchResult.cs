namespace Ralmetra.Epub;

/// <summary>
/// A place the in-book search found, as the reader's search lists it: told apart from the other
/// results by its Id, and read at the encoded position of its chapter and file position.
/// </summary>
public class EpubTextSearchResult : EpubSearchResult
{
    public EpubTextSearchResult(EpubSearchResult result)
        : base(result.Chapter, result.ChapterTitle, result.FilePosition, result.FoundPhrase, result.Length, result.Percent)
    {
    }

    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// Where in the book the place stands, in percent (as the reader's position: "42%").
    /// </summary>
    public string PositionText => $"{Math.Round(Percent).ToString(System.Globalization.CultureInfo.InvariantCulture)}%";

    public Core.Epub.EpubPosition Position => new Core.Epub.EpubPosition { chapterIndex = (short)Chapter.SpineIndex, position = FilePosition };
}

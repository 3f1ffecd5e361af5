namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Whether the reader's progress line counts percent of the chapter or of the whole book.
    /// </summary>
    public enum ChapterLeftDisplayMode
    {
        ChapterPercentsCount,
        BookPercentsCount,
    }
}

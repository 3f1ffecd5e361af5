namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Kind of a stored publication, kept as an int on the publication. EBook and Audio are the
    /// same kinds under the spelling other files use.
    /// </summary>
    public enum ContentType
    {
        // The values the server's list items (DocumentContentType) and the older version's databases give.
        Ebook = 1,
        Audiobook = 4,
        TTS,
        EBook = Ebook,
        Audio = Audiobook,
    }
}

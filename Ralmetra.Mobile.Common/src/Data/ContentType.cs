namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Kind of a stored publication, kept as an int on the publication. EBook and Audio are the
    /// same kinds under the spelling other files use; TTS is the kind a lector's or a TTS audiobook
    /// is stored under, the audiobook's (IsTts tells the two apart).
    /// </summary>
    public enum ContentType
    {
        // The values the server's list items (DocumentContentType) and the older version's databases give.
        Ebook = 1,
        Audiobook = 4,
        TTS = Audiobook,
        EBook = Ebook,
        Audio = Audiobook,
    }
}

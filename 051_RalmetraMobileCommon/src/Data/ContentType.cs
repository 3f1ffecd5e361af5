namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Kind of a stored publication, kept as an int on the publication. EBook and Audio are the
    /// same kinds under the spelling other files use.
    /// </summary>
    public enum ContentType
    {
        Ebook,
        Audiobook,
        TTS,
        EBook = Ebook,
        Audio = Audiobook,
    }
}

namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// How a publication opens: as text in the reader or in the audio player. The other names
    /// are the same two modes as other files spell them.
    /// </summary>
    public enum PresentationMode
    {
        Ebook,
        Audio,
        Epub = Ebook,
        Raw = Ebook,
        Text = Ebook,
        ReflowText = Ebook,
        FollowAlongText = Ebook,
        Info = Audio,
    }
}

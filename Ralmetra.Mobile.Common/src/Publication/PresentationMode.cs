namespace Ralmetra.Mobile.Common.Publication
{
    /// <summary>
    /// How a publication is shown: page flow or grid (stored as 0/1), as an ebook or as audio.
    /// </summary>
    public enum PresentationMode
    {
        PageFlow = 0,
        Grid = 1,
        Ebook,
        Audio
    }
}

namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// What the reader's position line counts: pages of the book or chapters.
    /// </summary>
    public enum BookPositionDisplayMode
    {
        Pages,
        Chapters,
    }
}

namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Text alignment in the reader. LegacyJustify is the value older versions stored for
    /// justified text; the import turns it into Justify.
    /// </summary>
    public enum ViewerTextAlign
    {
        Original,
        Justify,
        LegacyJustify,
    }
}

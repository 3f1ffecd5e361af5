namespace Ralmetra.Viewer
{
    /// <summary>
    /// Fallbacks used before the real page size is known.
    /// </summary>
    public static class ViewerConsts
    {
        public const int DefaultPageWidth = 320;
        public const int DefaultPageHeight = 480;
        /// <summary>
        /// The font scale is a percent, so 100 is unscaled text.
        /// </summary>
        public const double DefaultFontScale = 100d;
        /// <summary>
        /// Length of html (in characters) after which a chapter's body is cut into the next chunk.
        /// </summary>
        public const int ChunkTextLengthLimit = 102400;
    }
}

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// File names the app gives the files it keeps in a publication's folder and in the temp
    /// folder.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Extension (with the dot) of the cover and icon images.
        /// </summary>
        public const string DefaultItemIconExtension = ".jpg";

        public const string DefaultCoverFileName = "cover" + DefaultItemIconExtension;

        public const string DefaultPlaybackCoverFileName = "playback_cover" + DefaultItemIconExtension;

        /// <summary>
        /// Name of a sample's cover at a given width; width 0 is the full-size cover.
        /// </summary>
        public const string SampleCoverFileNameFormat = "cover_{0}" + DefaultItemIconExtension;

        /// <summary>
        /// Width in pixels of a sample's small cover.
        /// </summary>
        public const int SampleSmallCoverSize = 200;

        /// <summary>
        /// Namespace of the reader's own files (css, scripts) embedded in the app.
        /// </summary>
        public const string ResourceNamespace = "Ralmetra.Resources";

        /// <summary>
        /// Cover source of a publication that has no cover of its own.
        /// </summary>
        public const string PlaceholderSource = "placeholder";
    }
}

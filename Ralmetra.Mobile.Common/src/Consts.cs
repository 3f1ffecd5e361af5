namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// File names the app gives the files it keeps in a publication's folder and in the temp
    /// folder.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Words on one page of text (the reader's page, Ralmetra.Reader.Db WordsPerRalmetraPage); the reading-time
        /// estimate takes it as a minute's reading until enough of the user's own time is measured.
        /// </summary>
        public const double WordsPerPage = 200.0;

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
        /// Image shown while a publication has no cover file (the app's bundled placeholder).
        /// </summary>
        public const string PlaceholderSource = "cover_placeholder.png";

        /// <summary>
        /// Name of a temp cover (a title not on the shelf, keyed by its remote id).
        /// </summary>
        public const string TempCoverFileNameFormat = "temp_cover_{0}" + DefaultItemIconExtension;

        /// <summary>
        /// Namespace of the reader's own files (css, scripts) embedded in the app.
        /// </summary>
        public const string ResourceNamespace = "Ralmetra.Resources";

        /// <summary>
        /// User id the crash and error reports carry while no user is signed in.
        /// </summary>
        public const string AnonymousUserName = "anonymous";

        /// <summary>
        /// No-break space: keeps a number on one line with the word after it.
        /// </summary>
        public const string Nbsp = "\u00A0";

        /// <summary>
        /// Where the plural forms of counted words change.
        /// </summary>
        public static class Plurals
        {
            /// <summary>
            /// The first month count that takes the plural word; from 2 up to it the "few" form
            /// stands (in Polish 2-4 months take the few form, 5 and more the plural).
            /// </summary>
            public const int MonthPlural = 5;

            /// <summary>
            /// The text of a count of publications; its plural forms stand under this key with
            /// "_One", "_Few", "_Many" or "_Other" after it.
            /// </summary>
            public const string Publications = "Publications";
        }
    }
}

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Names of the older version's tables that the readers open, as its databases created them
    /// (Ralmetra.Reader.Db's CREATE TABLE statements, Ralmetra.Mobile.AudioPlayer's [Table] names).
    /// </summary>
    public static class LegacyDbTables
    {
        public const string Config = "Config";
        public const string Content = "Content";
        public const string BookShelf = "BookShelf";
        public const string BookShelfItem = "BookShelf_Version";
        public const string AudioContent = "audiocontent";
        public const string AudiobookToc = "audiotoc";
    }
}

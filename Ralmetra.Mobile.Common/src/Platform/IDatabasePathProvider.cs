namespace Ralmetra.Mobile.Common.Platform
{
    /// <summary>
    /// Where the app's Realm database file lives.
    /// </summary>
    public interface IDatabasePathProvider
    {
        string ProvideDbPath();

        /// <summary>
        /// With cached set, an earlier true answer may be reused without looking at the disk.
        /// </summary>
        bool DatabaseExists(bool cached = false);
    }
}

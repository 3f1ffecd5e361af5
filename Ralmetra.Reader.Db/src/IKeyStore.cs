namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Represents keystore provider.
    /// </summary>
    public interface IKeyStore
    {
        /// <summary>
        /// Generates new keystore file.
        /// </summary>
        void recreate();

        /// <summary>
        /// Path of the keystore file that recreate regenerates.
        /// </summary>
        string StoreFile { get; }
    }
}

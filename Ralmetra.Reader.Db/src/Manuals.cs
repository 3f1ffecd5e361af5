namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Represents supported Ralmetra manuals
    /// </summary>
    public enum Manuals
    {
        /// <summary>
        /// Polish manual
        /// </summary>
        PL = 50,

        /// <summary>
        /// English manual
        /// </summary>
        EN
    };
}

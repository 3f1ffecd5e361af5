namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Hashing behind an interface, so each platform can supply its own.
    /// </summary>
    public interface IMD5HashCalculator
    {
        /// <summary>
        /// Some db engine may require a MD5 hash of a book or other
        /// </summary>
        string GetHashString(string s);
    }
}

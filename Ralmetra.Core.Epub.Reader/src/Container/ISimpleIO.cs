namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// The portability interface for a very limited subset of IO functionality
    ///
    /// It is not intended to supplement System.IO.Stream in any kind of advanced
    /// file management.
    /// </summary>
    public interface ISimpleIO
    {
        bool FileExists(string p);

        void DeleteFile(string p);
    }
}

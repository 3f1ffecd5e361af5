using System.IO;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// ISimpleIO over the device's file system (the chapter processor checks for and deletes its cached files with it).
    /// </summary>
    public sealed class FileSystemIO : ISimpleIO
    {
        public bool FileExists(string p)
        {
            return File.Exists(p);
        }

        public void DeleteFile(string p)
        {
            File.Delete(p);
        }
    }
}

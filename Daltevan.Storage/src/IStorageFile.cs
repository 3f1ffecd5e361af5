using System.IO;

namespace Daltevan.Storage
{
    public interface IStorageFile : IStorageItem
    {
        /// <summary>
        /// The extension without its dot, e.g. "txt".
        /// </summary>
        string Extension { get; }

        Stream OpenRead();

        Stream OpenWrite();

        bool CanOpenWrite { get; }

        /// <summary>
        /// Opens the file for writing its content anew.
        /// </summary>
        Stream CreateFile();

        /// <summary>
        /// The MD5 of the content as 32 lowercase hex characters.
        /// </summary>
        string Md5Hash { get; set; }

        bool CanSetMd5Hash { get; }

        void CopyTo(IStorageFile destination);
    }
}

using System.IO;

namespace Daltevan.Storage
{
    public interface IStorageFile : IStorageItem
    {
        /// <summary>Extension without the dot.</summary>
        string Extension { get; }
        Stream OpenRead();
        Stream OpenWrite();
        bool CanOpenWrite { get; }
        /// <summary>Opens the file for writing from its start.</summary>
        Stream CreateFile();
        /// <summary>Lower-case hex MD5 of the content.</summary>
        string Md5Hash { get; set; }
        bool CanSetMd5Hash { get; }
        void CopyTo(IStorageFile destination);
    }
}

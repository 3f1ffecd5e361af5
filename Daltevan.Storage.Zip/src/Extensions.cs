/*
 * Treats a zip entry as a directory when its full name ends with a forward slash or a backslash.
 */
using System.IO.Compression;
using System.Linq;

namespace Daltevan.Storage.Zip
{
    internal static class Extensions
    {
        public static bool IsDirectory(this ZipArchiveEntry entry)
        {
            var lastChar = entry.FullName.LastOrDefault();
            return lastChar == '/' || lastChar == '\\';
        }
    }
}

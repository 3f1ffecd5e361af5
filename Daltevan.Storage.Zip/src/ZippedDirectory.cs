using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Daltevan.Storage.Zip
{
    public sealed class ZippedDirectory : ZipContainer, IStorageDirectory
    {
        internal ZippedDirectory(ZipArchiveEntry dir, bool readOnly, DateTimeOffset lastUpdate) : base(dir?.Archive, dir, readOnly, lastUpdate)
        {
            Dir = dir;
        }

        internal ZippedDirectory(ZipArchive zip, string dirName, bool readOnly, DateTimeOffset lastUpdate) : base(zip, dirName, readOnly, lastUpdate)
        {
            Dir = null;
        }

        internal ZipArchiveEntry Dir { get; }
        internal string Path => currentFileName;

        string IStorageItem.Path => Path;

        /// <summary>
        /// The name is the last segment of the folder path, without the trailing slash.
        /// </summary>
        internal string Name => Path == null ? null : System.IO.Path.GetFileName(Path);
        string IStorageItem.Name => Name;

        DateTimeOffset IStorageItem.LastUpdated => lastUpdate;

        /// <summary>
        /// The size is the sum of the sizes of all entries whose names start with this folder path
        /// and a slash, so a sibling whose name starts the same is left out.
        /// </summary>
        long IStorageItem.Size => GetDirectorySize(zip, currentFileName);

        IStorageDirectory IStorageDirectory.Parent
        {
           
            get
            {
               // This creates a folder object for the parent path, sharing the same
               // sizeMap; a top-level folder's parent is the archive root, so it gets null.
               if (currentFileName != null)
               {
                  string trimmed = currentFileName.TrimEnd('/');
                  int idx = trimmed.LastIndexOf('/');
                  string parentName = idx < 0 ? null : trimmed.Substring(0, idx + (currentFileName.EndsWith("/") ? 1 : 0));
                  return parentName == null ? null : new ZippedDirectory(zip, parentName, readOnly, lastUpdate) { sizeMap = sizeMap };
               }
               return null;
            }
        }

        private long GetDirectorySize(ZipArchive file, string currentDir)
        {
            return file.Entries.Where(e => e.FullName.StartsWith(currentDir + Separator)).Sum(e => GetSize(e)); 
        }

        public override string ToString()
        {
            return "zipped dir: " + currentFileName;
        }
    }
}

/*
 * Exposes a zip archive as both a storage provider and the root container, handing the archive to
 * the ZipContainer base with no entry as the root. The root's timestamp is the latest
 * LastWriteTime among the entries, or the current time for an empty archive. Path joining rejects
 * parent-directory segments and rooted paths. Disposal closes the archive only when the provider
 * was told it owns it.
 */
namespace Daltevan.Storage.Zip
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    public sealed class ZipStorage : ZipContainer, IStorageProvider, IStorageContainer, IDisposable
    {
        /// <summary>
        /// Set when the provider owns the archive. Dispose checks it, so an archive owned by the
        /// caller stays open.
        /// </summary>
        private readonly bool disposeZip;

        public ZipStorage(ZipArchive zip, bool disposeZip = false, bool readOnly = false)
            : base(zip, (ZipArchiveEntry)null, readOnly, zip.Entries.Any() ? zip.Entries.Max(e => e.LastWriteTime) : DateTimeOffset.Now)
        {
            this.disposeZip = disposeZip;
            if (!readOnly)
            {
                this.SetupLengthDictionary();
            }
        }

        string IStorageProvider.Combine(string path1, string path2)
        {
            path1 = path1 ?? string.Empty;
            path2 = path2 ?? string.Empty;

            if (path1.Contains("../") || path1.Contains(@"..\"))
            {
                throw new ArgumentOutOfRangeException("path1", path1, "not supported path with dir up operator");
            }

            if (path2.Contains("../") || path2.Contains(@"..\"))
            {
                throw new ArgumentOutOfRangeException("path2", path2, "not supported path with dir up operator");
            }

            // The filter passes over exceptions that Path.IsPathRooted raises for invalid path
            // characters, so such paths are not rejected here. The explicit absolute-path
            // exception does not match the filter, so it propagates.
            try
            {
                if (Path.IsPathRooted(path1))
                {
                    throw new ArgumentException("path cannot be absolute", "path1");
                }
            }
            catch (ArgumentException inner) when (inner.StackTrace.ToLower().Contains("invalidpathchars"))
            {
                // these are just invalid chars for path
            }

            try
            {
                if (Path.IsPathRooted(path2))
                {
                    throw new ArgumentException("path cannot be absolute", "path2");
                }
            }
            catch (ArgumentException inner) when (inner.StackTrace.ToLower().Contains("invalidpathchars"))
            {
                // these are just invalid chars for path
            }

            // Nulls have already become empty strings, so Combine("a", "b") gives "a/b" and
            // Combine(null, "b") gives "/b".
            return string.Format("{0}{1}{2}", path1, '/', path2);
        }

        bool IStorageProvider.IsCaseSensitive => true;

        public override string ToString()
        {
            return "ZIP: " + this.currentFileName;
        }

        void IDisposable.Dispose()
        {
            if (this.disposeZip)
            {
                this.zip.Dispose();
            }
        }
    }
}

/*
 * Builds a named storage over a zip archive on disk and exposes it through a ZipStorage provider.
 * Create reads the optional case-sensitive setting, opens the archive for reading or for update
 * depending on readOnly, and passes it to a constructor that wraps it in a ZipStorage which owns
 * the archive. No URIs are offered: both URI capability flags are false, the async provider and
 * base URI are null, and both CreateUri overloads throw NotSupportedException.
 */
namespace Daltevan.Storage.Zip.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;

    public sealed class ZippedFileSystem : StorageMeta
    {
        public static ZippedFileSystem Create(IDictionary<string, string> config, string name, string path, bool readOnly = false)
        {
            // This stays false when the key is absent. A value that is present must parse as a
            // bool, so "True" or "false" pass but "yes" throws.
            bool caseSensitive = false;

            string caseSensitiveValue;
            if (config.TryGetValue("case-sensitive", out caseSensitiveValue) && !bool.TryParse(caseSensitiveValue, out caseSensitive))
            {
                throw new ArgumentOutOfRangeException("config", caseSensitiveValue, "case sensitive option for storage " + name + " is not a valid bool value");
            }

            ZipArchive zip = null;
            // Any failure while opening, including the null check below, is caught here. It is
            // rethrown as ArgumentOutOfRangeException with the original exception kept as the
            // inner exception.
            try
            {
                zip = ZipFile.Open(path, readOnly ? ZipArchiveMode.Read : ZipArchiveMode.Update);
                if (zip == null)
                {
                    throw new ArgumentOutOfRangeException("path", path, "file is not a valid zip file");
                }
            }
            catch (Exception inner)
            {
                throw new ArgumentOutOfRangeException(path + " is not a valid zip file", inner);
            }

            return new ZippedFileSystem(name, zip, caseSensitive, readOnly);
        }

        internal ZippedFileSystem(string name, ZipArchive zip, bool caseSensitive, bool readOnly)
            : base(name)
        {
            if (zip == null)
            {
                throw new ArgumentNullException("zip");
            }

            // Passing true makes the ZipStorage dispose the archive when the storage itself is
            // disposed.
            this.Provider = new ZipStorage(zip, true, readOnly);
        }

        internal ZippedFileSystem(string name, string basePath, bool caseSensitive, bool readOnly)
            : base(name)
        {
            if (string.IsNullOrEmpty(basePath))
            {
                throw new ArgumentNullException("basePath");
            }

            // A relative path is resolved against the current working directory before the archive
            // is opened.
            if (!Path.IsPathRooted(basePath))
            {
                basePath = Path.GetFullPath(basePath);
            }

            this.Provider = new ZipStorage(ZipFile.Open(basePath, readOnly ? ZipArchiveMode.Read : ZipArchiveMode.Update), true, readOnly);
        }

        public override Uri BaseUri
        {
            get { return null; }
        }

        public override IStorageProvider Provider { get; }

        public override Async.IAsyncStorageProvider AsyncProvider
        {
            get { return null; }
        }

        public override bool SupportsLimitedTimeUris
        {
            get { return false; }
        }

        public override bool SupportsInfiniteTimeUris
        {
            get { return false; }
        }

        protected override string CreateUri(IStorageFile file, TimeSpan? duration)
        {
            throw new NotSupportedException("zip storage does not support urls");
        }

        protected override string CreateUri(IStorageFile file, ReadUriProperties properties)
        {
            throw new NotSupportedException("zip storage does not support urls");
        }

        public override string ToString()
        {
            // BaseUri is always null for zip storage, so this always falls back to the base
            // ToString.
            return this.BaseUri != null ? this.BaseUri.ToString() : base.ToString();
        }
    }
}

/*
 * Wraps one archive entry as a storage file and keeps its container so that length changes reach
 * the container's sizeMap through UpdateRawLength. Streams for reading and writing come from the
 * entry and are wrapped in ZipStreamWrapper together with this object. Opening for writing clears
 * the cached MD5 hash, which is otherwise computed from the entry's contents on first read or set
 * by the caller. CopyTo swaps in a new destination entry when both files are in the same archive,
 * and otherwise streams into the destination's CreateFile.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Daltevan.Storage.Zip
{
    public sealed class ZippedFile : IStorageFile
    {
        /// <summary>
        /// The parent is kept so that size updates reach the container's sizeMap.
        /// </summary>
        private readonly ZipContainer parent;
        /// <summary>
        /// Not readonly, because a same-archive CopyTo gives the destination a newly created entry
        /// through Entry.
        /// </summary>
        private ZipArchiveEntry file;
        private readonly bool readOnly;
        /// <summary>
        /// Cached lowercase hex digest; null means it is computed again on the next read.
        /// </summary>
        private string md5Hash;
        /// <summary>
        /// IsMatch searches anywhere in the value, so any string containing 32 lowercase hex
        /// characters is accepted.
        /// </summary>
        private static readonly Regex Md5HashRegex = new Regex("[0-9a-f]{32}");

        internal ZipArchiveEntry Entry
        {
            get => file;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                file = value;
            }
        }

        /// <summary>
        /// The length comes from the container's GetSize, so it reflects sizeMap in writable mode.
        /// </summary>
        internal ZippedFile(ZipContainer parent, ZipArchiveEntry entry, long length, bool readOnly)
        {
            this.parent = parent;
            file = entry;
            this.readOnly = readOnly;
            UncompressedLength = length;
        }

        string IStorageItem.Path => file.FullName;

        string IStorageItem.Name => Path.GetFileName(file.FullName);

        internal void UpdateRawLength(long len)
        {
            // Only a real change reaches the container, keeping sizeMap and this object in step.
            if (len == UncompressedLength) return;
            UncompressedLength = len;
            parent.UpdateSize(file.FullName, len);
        }

        internal long UncompressedLength { get; private set; }

        long IStorageItem.Size => UncompressedLength;
        DateTimeOffset IStorageItem.LastUpdated => file.LastWriteTime;

        string IStorageFile.Extension
        {
            get
            {
                try
                {
                    // GetExtension yields ".gz" for "a/b.tar.gz", and removing the dots gives
                    // "gz".
                    return Path.GetExtension(file.FullName).Replace(".", string.Empty);
                }
                catch (ArgumentException)
                {
                    // Fallback when GetExtension rejects the name: the text after the last dot of
                    // the full name.
                    int i = file.FullName.LastIndexOf('.');
                    if (i < 0)
                    {
                        return string.Empty; //no extension
                    }
                    return file.FullName.Substring(i + 1);
                }
            }
        }

        private Stream Open(bool allowWrite)
        {
            // Any write may change the content, so the cached hash is dropped before the stream is
            // handed out.
            if (allowWrite) md5Hash = null;
            Stream source = file.Open();
            return new ZipStreamWrapper(this, source, allowWrite);
        }

        Stream IStorageFile.OpenRead()
        {
           return Open(false);
        }

        Stream IStorageFile.OpenWrite()
        {
            if (readOnly)
            {
                throw new InvalidOperationException("zip was opened in readonly mode");
            }
            return Open(true);
        }

        /// <summary>
        /// Matches the check in OpenWrite and CreateFile.
        /// </summary>
        bool IStorageFile.CanOpenWrite => !readOnly;

        Stream IStorageFile.CreateFile()
        {
            if (readOnly)
            {
                throw new InvalidOperationException("zip was opened in readonly mode");
            }
            md5Hash = null;
            Stream target = Open(true);
            // In update mode the entry opens over its old content, which is cut off so the file
            // is written anew; the wrapper reports the new length.
            if (target.CanSeek)
            {
                target.SetLength(0);
            }
            return target;
        }

        string IStorageFile.Md5Hash
        {
            get
            {
                if (md5Hash == null)
                {
                    // Hashes the entry's stored content and caches the result until the next
                    // writable open.
                    using (Stream input = file.Open())
                    {
                        using (MD5 md5 = MD5.Create())
                        {
                            byte[] hash = md5.ComputeHash(input);
                            // BitConverter gives dash-separated uppercase pairs; removing the
                            // dashes and lowering case gives a 32-character lowercase string.
                            md5Hash = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
                        }
                    }
                }
                return md5Hash;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException(nameof(value), "hash must not be empty");
                }
                if (!Md5HashRegex.IsMatch(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "string is not a valid hex representation of md5 hash");
                }
                md5Hash = value;
            }
        }

        /// <summary>
        /// The setter accepts any value that passes the format check, without reading the content.
        /// </summary>
        bool IStorageFile.CanSetMd5Hash => true;

        void IStorageFile.CopyTo(IStorageFile destination)
        {
            if (destination == null) throw new ArgumentNullException(nameof(destination));

            if (destination is ZippedFile z)
            {
                // The same-archive path copies entries directly instead of going through the
                // destination's CreateFile.
                if (ReferenceEquals(z.file.Archive, file.Archive)) //optimisation for same archive
                {
                    if (readOnly) throw new InvalidOperationException("zip was opened in read only mode, cannot copy entry");
                    // Copying a file onto itself leaves everything unchanged.
                    if (ReferenceEquals(z.file, file)) return;
                    // The old entry goes first, or the archive's name lookup loses the new one.
                    z.file.Delete();
                    ZipArchiveEntry newEntry = file.Archive.CreateEntry(z.file.FullName);
                    using (Stream dest = newEntry.Open())
                    {
                        using (Stream source = file.Open())
                        {
                            source.CopyTo(dest);
                        }
                    }
                    // The destination takes over the new entry, this file's length (which also
                    // updates its container's sizeMap), and this file's cached hash.
                    z.Entry = newEntry;
                    z.UpdateRawLength(UncompressedLength);
                    z.md5Hash = md5Hash;
                    return;
                }
            }
            using (Stream source = file.Open())
            {
                // CreateFile on the destination starts it afresh, so its old content is not kept.
                using (Stream target = destination.CreateFile())
                {
                    source.CopyTo(target);
                }
            }
        }

        public override string ToString()
        {
            return "zipped file: " + file.FullName;
        }
    }
}

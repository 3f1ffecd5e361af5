/*
 * Gives zip-level access to an EPUB file on disk, decrypting it on the fly when an encryption key
 * is supplied. The constructor checks the path once. OpenZip then opens either a decrypting stream
 * or the plain file as a zip archive and wraps it in a ZipStorage, while the other members throw
 * NotSupportedException.
 */
namespace Ralmetra.Epub
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using Core.Epub.Reader.Container;
    using Core.Utils.Encryption;
    using Daltevan.Storage;
    using Daltevan.Storage.Zip;
    using Optional;

    /// <summary>
    ///   Represents access to EPUB eBook files on disk.
    ///   Missing: some things that are NotSupportedException.
    /// </summary>
    public class EpubFileBookData : IBookData
    {
        /// <summary>
        /// None means the file is read as a plain zip; Some selects the decrypting branch in
        /// OpenZip.
        /// </summary>
        private readonly Option<EncryptionKey> _encryptionKey;

        public EpubFileBookData(string path, Option<EncryptionKey> encryptionKey)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Existence is checked only here, so a file removed later fails only when OpenZip
            // opens it.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }

            FileName = path;
            _encryptionKey = encryptionKey;
        }

        #region PROPERTIES
        public string FileName { get; }

        public long Version => throw new NotSupportedException();

        #endregion

        #region METHODS
        public void ClearCache(string suffix)
        {
            throw new NotSupportedException();
        }

        public long GetCacheSize(string suffix)
        {
            throw new NotSupportedException();
        }

        public string GetPathToFileInSameDir(string fileName)
        {
            throw new NotSupportedException();
        }

        public Stream OpenReadStream(string path)
        {
            throw new NotSupportedException();
        }

        public Stream OpenWriteStream(string path)
        {
            throw new NotSupportedException();
        }

        IStorageProvider IBookData.OpenZip()
        {
            IStorageProvider result = null;
            // Match runs exactly one branch, so result is assigned before returning unless opening
            // throws.
            _encryptionKey.Match(
                encKey =>
                {
                    // it would be more efficient to open as zip, decrypt zip, get document decrypt directly, but 
                    // this is simpler.

                    var stream = new DecryptingStream(encKey, false);
                    stream.open(FileName);

                    // Opened without a mode, the archive is read-only over the decrypted bytes.
                    var archive = new ZipArchive(stream);
                    result = new ZipStorage(archive, false, true);
                },
                () =>
                {
                    var archive = ZipFile.OpenRead(FileName);
                    result = new ZipStorage(archive, false, true);
                });

            return result;
        }

        #endregion
    }
}

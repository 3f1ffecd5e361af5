/*
 * Carries the details of an EPUB file to import: path, size, MD5 hash, title and author. The
 * constructor rejects a length of zero or less and any null argument, so every built instance has
 * all five values set; empty strings are still accepted. The hash array is kept as passed, not
 * copied.
 */
using System;

namespace Ralmetra.Mobile.Db.Publications {
    public class ImportEpubInfo {
        public ImportEpubInfo(string localFilePath, long fileLength, byte[] fileMd5Hash, string title, string author) {
            if (fileLength <= 0) {
                throw new ArgumentOutOfRangeException(nameof(fileLength));
            }
            LocalFilePath = localFilePath ?? throw new ArgumentNullException(nameof(localFilePath));
            FileLength = fileLength;
            FileMd5Hash = fileMd5Hash ?? throw new ArgumentNullException(nameof(fileMd5Hash));
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Author = author ?? throw new ArgumentNullException(nameof(author));
        }

        public string LocalFilePath { get; }

        public long FileLength { get; }

        public byte[] FileMd5Hash { get; }

        public string Title { get; }

        public string Author { get; }
    }
}

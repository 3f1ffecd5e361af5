/*
 * Wraps one book's version record to give the reader its files. The epub is opened as a storage
 * provider with the book's DRM key. Read and write streams are wrapped in decrypting or encrypting
 * streams when the key has both an iv and a key value. Cache files live in a per-book folder under
 * the configured document folder and are found by extension; clearing them ignores errors.
 */
using Daltevan.Storage;
using Ionic.Zip;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using System;
using System.IO;

namespace Ralmetra.Reader.Utils.Book
{
    public class ReaderBook : IBookData
    {
        private readonly VersionInfo issue;
        public VersionInfo Issue { get { return issue; } }

        public ReaderBook(VersionInfo issue)
        {
            if (issue == null)
            {
                throw new ArgumentNullException("issue");
            }

            this.issue = issue;
        }

        public IStorageProvider OpenZip()
        {
            return Docs.openZip(Docs.getContentPath(issue, "epub"),
                issue.DrmKey, issue);
        }

        public string FileName
        {
            get
            {
                return issue.FileName;
            }
        }

        public long Version
        {
            get
            {
                return issue.Version;
            }
        }

        public Stream OpenReadStream(string path)
        {
            Stream originalStream = Ralmetra.Reader.IO.FileWorker.OpenRead(path);
            // Without a DRM key, or when its iv or key is null, the plain file stream is returned
            // unchanged.
            if(issue.DrmKey != null)
            {
                byte[] iv = issue.DrmKey.iv;
                byte[] key = issue.DrmKey.key;
                if(iv != null && key != null) {
                    DecryptingStream s = new DecryptingStream(new EncryptionKey()
                                                                {
                                                                    iv = iv,
                                                                    key = key
                                                                });
                    // The decrypting wrapper is opened over the file stream and returned in its
                    // place.
                    s.open(originalStream);
                    originalStream = s;
                }
            }
            return originalStream;
        }

        public Stream OpenWriteStream(string path)
        {
            // FileMode.Create creates the file or truncates an existing one before it is written.
            Stream originalStream = Ralmetra.Reader.IO.FileWorker.Open(path, FileMode.Create);
            if(issue.DrmKey != null)
            {
                byte[] iv = issue.DrmKey.iv;
                byte[] key = issue.DrmKey.key;
                if(iv != null && key != null) {
                    EncryptingStream s = new EncryptingStream(new EncryptionKey()
                                                                {
                                                                    iv = iv,
                                                                    key = key
                                                                });
                    s.open(originalStream);
                    originalStream = s;
                }
            }
            return originalStream;
        }


        public String GetPathToFileInSameDir(String fileName)
        {
            // Gives DocumentFolder/FileName/fileName, the same per-book folder the cache methods
            // scan.
            return FileWorker.combinePaths(Config.Instance.DocumentFolder, FileWorker.combinePaths(issue.FileName, fileName));
        }

        public long GetCacheSize(String suffix)
        {
            string[] entries = FileWorker.GetFiles(FileWorker.combinePaths(Config.Instance.DocumentFolder, issue.FileName));
            long size = 0;
            foreach (string entry in entries)
            {
                // The dot is added before the suffix and EndsWith is case-sensitive, so "png"
                // matches "a.png" but not "a.PNG". Listing errors are not caught here.
                if (entry.EndsWith("." + suffix))
                {
                    size += FileWorker.GetFileLength(entry);
                }
            }
            return size;
        }

        public void ClearCache(String suffix)
        {
            try
            {
                string[] entries = FileWorker.GetFiles(FileWorker.combinePaths(Config.Instance.DocumentFolder, issue.FileName));

                foreach (String entry in entries)
                {
                    if (entry.EndsWith("." + suffix))
                    {
                        // Each delete has its own catch, so one file that fails does not stop the
                        // rest. The outer catch swallows a failure while listing the folder.
                        try
                        {
                            FileWorker.Delete(entry);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}

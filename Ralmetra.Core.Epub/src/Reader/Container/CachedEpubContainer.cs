/*
 * Caches the parsed EPUB structure on disk so that later opens of the same book can skip parsing.
 * LoadEpub runs under one static lock shared by every instance. It first tries to deserialize an
 * EpubStructure from a cache file that sits beside the book. On a miss it parses through the base
 * container and writes the result back to that same path. A failed read or write deletes the cache
 * file, so the next open parses again.
 */
using System;
using System.IO;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Reader.IO;
using Ionic.Zip;
using Ralmetra.Reader.Utils;
using Ralmetra.Core.Epub.Reader.Model;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class CachedEpubContainer : EpubContainer
    {
        private IMD5HashCalculator hash;
        private static object _loadEpubLock = new object();

        /// <summary>
        /// Public entry point that uses the constant page estimation and starts loading at once.
        /// </summary>
        public CachedEpubContainer(IBookData issue, IMD5HashCalculator hash)
            : this(issue, PageEstimation.Consts, hash, true)
        {
        }

        /// <summary>
        /// When startLoadNow is false, the zip is not opened and LoadContainer is not called, so
        /// the caller must do both itself.
        /// </summary>
        protected CachedEpubContainer(IBookData issue, PageEstimation estimation, IMD5HashCalculator hash, bool startLoadNow)
        {
            if (issue == null)
                throw new ArgumentNullException("issue");

            this.Issue = issue;

            if (hash == null)
                throw new ArgumentNullException("hash");

            this.hash = hash;

            if (!startLoadNow)
                return;

            this.zip = issue.OpenZip();
            LoadContainer(estimation);
        }

        private string GetStructureCachePath(ZipFile zip)
        {
            // The book version is part of the key, so a new version of the same file gets a
            // different cache file and the old one is not read.
            var iss = Issue != null ? Issue.Version.ToString() : zip.Name;
            // The prefix, version and zip name are hashed into a file name ending in ".lgm";
            // changing the prefix makes every existing cache file unreachable.
            var path = hash.GetHashString("1-structure-cache-" + iss + zip.Name) + ".lgm";
            
            if (Issue == null)
                return path;

            return Issue.GetPathToFileInSameDir(path);
        }

        protected EpubStructure TryGetCachedChapter(ZipFile zip,out string path)
        {
            EpubStructure result = null;
            // The path is set before any reading so that LoadEpub gets it even on a miss and can
            // write the fresh structure there.
            path = GetStructureCachePath(zip);
            try
            {
                if (FileExists(path))
                {
                    using (Stream fs = Issue.OpenReadStream(path))
                    using (var bs = new BufferedStream(fs))
                    using (var reader = new BinaryReader(bs))
                    {
                        result = new EpubStructure(reader, zip);
                    }
                }
            }
            catch (Exception)
            {
                result = null;
                DeleteFile(path);
            }

            return result;
        }

        protected void CacheEpubStructure(EpubStructure result, string path)
        {
            try
            {
                using (Stream fs = Issue.OpenWriteStream(path))
                using (var bs = new BufferedStream(fs))
                using (var writer = new BinaryWriter(bs))
                {
                    result.Serialize(writer);
                    // Pushes the buffered bytes to the underlying stream before the writers are
                    // disposed.
                    bs.Flush();
                }
            }
            catch (Exception)
            {
                DeleteFile(path);
            }
        }

        protected override EpubStructure LoadEpub(ZipFile zip, Action<string> warnHandler)
        {
            // The lock is static, so only one book at a time, across all instances, is read from
            // cache or parsed.
            lock (_loadEpubLock)
            {
                string path = null;
                var result = TryGetCachedChapter(zip, out path);
                if (result != null)
                {
                    // A structure read from cache was not built with warnHandler, so the handler
                    // is attached here to receive later parser warnings.
                    result.OnParserWarning += warnHandler;
                    return result;
                }
                
                result = base.LoadEpub(zip, warnHandler);

                // Write failures are swallowed inside CacheEpubStructure, so the parsed result is
                // still returned.
                CacheEpubStructure(result, path);

                return result;
            }
        }

        private bool FileExists(string p)
        {
            return FileWorker.Exists(p);
        }

        private void DeleteFile(string p)
        {
            // Deletion is best effort; an exception here must not hide the original read or write
            // failure.
            try
            {
                FileWorker.Delete(p);
            }
            catch
            {
            }
        }
    }
}

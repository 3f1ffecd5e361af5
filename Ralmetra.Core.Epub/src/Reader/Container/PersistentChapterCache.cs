/*
 * Stores two kinds of cache files beside the book for each chapter: parsed metadata (body
 * attributes, css, images, links, scripts, anchors) and processed output (dimensions, head
 * content, chunk HTML). The four read and write methods catch exceptions, delete the file involved
 * and report failure through false or null, so a bad file is rebuilt by the next write. Each file
 * path has one lock object shared by all instances. Processed files are read lazily:
 * DeserializeProcessed builds PersistedChapterChunk objects that hold file offsets, and each chunk
 * reads its HTML later under a lock on this cache.
 */
using Ralmetra.Reader.IO;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class PersistentChapterCache
    {
        /// <summary>
        /// Supplies the wrapper for the Chapter and ProcessedChapter objects built during reads,
        /// and PaginationScriptsLen for the latter.
        /// </summary>
        private IChapterHtmlWrapper ctx;
        /// <summary>
        /// Resolves the zip paths stored in parsed files back to content items and chapters.
        /// </summary>
        private EpubContainer epub;
        private IBookData issue;
        private IMD5HashCalculator hash;

        /// <summary>
        /// issue must not be null, so the null branches in the path helpers are reached only
        /// through ClearChapterCache.
        /// </summary>
        internal PersistentChapterCache(IChapterHtmlWrapper wrapper, EpubContainer epub, IBookData issue, IMD5HashCalculator md5Hash)
        {
            if (issue == null)
            {
                throw new ArgumentNullException("issue");
            }
            this.epub = epub;
            this.issue = issue;
            this.hash = md5Hash;
            this.ctx = wrapper;
        }

        /// <summary>
        /// One lock object per cache file path, created on first use and shared by all instances
        /// and threads, so reads and writes of the same file do not overlap. The dictionary itself
        /// is locked while an entry is looked up or added.
        /// </summary>
        private static Dictionary<string, object> _chapterPathLocks = new Dictionary<string, object>();

        /// <summary>
        /// Fills c in place from the parsed file. Any failure, including a missing file or an
        /// unresolvable reference, deletes the file and returns false. If computing the path threw,
        /// path is still null and nothing is deleted.
        /// </summary>
        public bool ReadCachedChapter(Chapter c)
        {
            string path = null;
            try
            {
                path = GetChapterCachePath(c, issue, hash);
                DeserializeChapter(c, path, issue);
                return true;
            }
            catch (Exception)
            {
                DeleteIfExists(path);
                return false;
            }
        }

        public bool CacheChapter(Chapter c)
        {
            string path = null;
            try
            {
                path = GetChapterCachePath(c, issue, hash);
                // Anchor children share their parent's zip path and therefore its file, so only
                // non-anchor chapters force a rewrite.
                SerializeChapter(c, path, issue, !c.IsAnchorChild);
                return true;
            }
            catch (Exception)
            {
                DeleteIfExists(path);
                return false;
            }
        }

        /// <summary>
        /// Errors during deletion are ignored, and a null path does nothing.
        /// </summary>
        private void DeleteIfExists(string path)
        {
            try
            {
                if (path != null && FileWorker.Exists(path))
                {
                    FileWorker.Delete(path);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Returns null both for a missing file and for any failure; only the failure case deletes
        /// the file.
        /// </summary>
        public ProcessedChapter ReadCachedProcessedChapter(Chapter c)
        {
            string path = null;
            try
            {
                path = GetProcessedChapterCachePath(c, issue, hash);
                try
                {
                    return DeserializeProcessed(c, path, issue, false);
                }
                catch (IOException)
                {
                    // After an IOException the read is retried once after a pause scaled to the
                    // chapter: Size/2048 milliseconds, kept between 25 and 500. A Size of 200000
                    // waits 97 ms.
                    Thread.Sleep(Math.Min(500, Math.Max(25, (int)(c.Size / (1024 * 2)))));
                    return DeserializeProcessed(c, path, issue, false);
                }
            }
            catch (Exception)
            {
                DeleteIfExists(path);
                return null;
            }
        }

        public bool CacheProcessedChapter(ProcessedChapter c)
        {
            string path = null;
            try
            {
                path = GetProcessedChapterCachePath(c.OriginalChapter, issue, hash);
                // Without forceOverwrite, an existing file that passes the check read is kept.
                SerializeProcessed(c, path, issue, !c.OriginalChapter.IsAnchorChild);
                return true;
            }
            catch (Exception)
            {
                DeleteIfExists(path);
                return false;
            }
        }

        /// <summary>
        /// Checks only that the file exists; it may still fail to read.
        /// </summary>
        public bool IsProcessedChapterCached(Chapter c)
        {
            return FileWorker.Exists(GetProcessedChapterCachePath(c, issue, hash));
        }

        /// <summary>
        /// Deletes the processed file and then the parsed file. An exception from the first
        /// deletion skips the second and is ignored.
        /// </summary>
        public static void ClearChapterCache(Chapter c, IBookData issue, IMD5HashCalculator hash)
        {
            try
            {
                DeleteFile(GetProcessedChapterCachePath(c, issue, hash));
                DeleteFile(GetChapterCachePath(c, issue, hash));
            }
            catch (Exception)
            { }
        }

        private static void DeleteFile(string p)
        {
            if (FileWorker.Exists(p))
            {
                FileWorker.Delete(p);
            }
        }

        /// <summary>
        /// Cache names come from hashing a prefix, the book version and the chapter's zip path, so
        /// chapters that share a zip path share a file and a new book version gets new files. The
        /// different prefixes keep processed and parsed files apart.
        /// </summary>
        private static string GetProcessedChapterCachePath(Chapter pc, IBookData issue, IMD5HashCalculator hash)
        {
            string version = (issue != null) ? issue.Version.ToString() : "1";
            string path = hash.GetHashString("v8processed" + version + pc.ZipPath) + ".lgm";
            return (issue != null) ? issue.GetPathToFileInSameDir(path) : path;
        }

        private static string GetChapterCachePath(Chapter c, IBookData issue, IMD5HashCalculator hash)
        {
            // Without an issue, the version part falls back to the chapter's ToString, whereas the
            // processed path uses a fixed 1.
            string version = (issue != null) ? issue.Version.ToString() : c.ToString();
            string path = hash.GetHashString("v8" + version + c.ZipPath) + ".lgm";
            return (issue != null) ? issue.GetPathToFileInSameDir(path) : path;
        }

        private void DeserializeChapter(Chapter res, string path, IBookData book)
        {
            // A missing file throws without setting the parsed flags, so ReadCachedChapter
            // reports failure.
            if (!FileWorker.Exists(path))
            {
                throw new PersistentCacheException("cache file not found: " + path);
            }
            object pathLock;
            lock (_chapterPathLocks)
            {
                if (!_chapterPathLocks.ContainsKey(path))
                {
                    _chapterPathLocks[path] = new object();
                }
                pathLock = _chapterPathLocks[path];
            }
            lock (pathLock)
            {
                using (Stream stream = book.OpenReadStream(path))
                {
                    using (BinaryReader br = new BinaryReader(new BufferedStream(stream)))
                    {
                        // The file starts with the chapter's zip path; a different path throws, so
                        // a file written for another chapter is never applied.
                        string zp = DeserializeString(br);
                        if (zp != res.ZipPath)
                        {
                            throw new PersistentCacheException("inconsistent cache: expected " + res.ZipPath + ", but got " + zp);
                        }
                        // DeserializeString returns null for a zero length, so an empty BodyClass
                        // or BodyStyle comes back as null.
                        res.BodyClass = DeserializeString(br);
                        res.BodyStyle = DeserializeString(br);
                        res.HasTables = br.ReadBoolean();
                        // Each list is an Int32 count followed by its records, in the order
                        // SerializeChapter writes them: css, images, links, scripts, anchors.
                        // Every stored path must resolve through epub, or the read throws.
                        int count = br.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            string cszp = DeserializeString(br);
                            ContentItem ci = epub.GetContentItem(cszp);
                            if (ci == null)
                            {
                                throw new PersistentCacheException("failed to find css: " + cszp);
                            }
                            res.css.Add(ci);
                        }
                        count = br.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            string isz = DeserializeString(br);
                            ContentItem ci = epub.GetContentItem(isz);
                            if (ci == null)
                            {
                                throw new PersistentCacheException("failed to find image: " + isz);
                            }
                            // Object initializer members are evaluated in the order written, which
                            // matches the write order: position, height, width.
                            ImageData id = new ImageData
                                                {
                                                    Image = ci,
                                                    InputPosition = br.ReadInt32(),
                                                    OriginalHeight = br.ReadInt32(),
                                                    OriginalWidth = br.ReadInt32()
                                                };
                            res.images.Add(id);
                        }
                        count = br.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            string lzp = DeserializeString(br);
                            Chapter c = epub.GetChapterByZipPath(lzp);
                            if (c == null)
                            {
                                throw new PersistentCacheException("failed to find linked chapter: " + lzp);
                            }
                            // A linked chapter that is already in the list is not added again.
                            if (!res.links.Contains(c))
                            {
                                res.links.Add(c);
                            }
                        }
                        count = br.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            string jzp = DeserializeString(br);
                            ContentItem ci = epub.GetContentItem(jzp);
                            if (ci == null)
                            {
                                throw new PersistentCacheException("failed to find script: " + jzp);
                            }
                            res.scripts.Add(ci);
                        }
                        count = br.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            string anchid = DeserializeString(br);
                            int pos = br.ReadInt32();
                            res.AddAnchor(anchid, pos);
                        }
                    }
                    // The parse flags are set only after the whole file has been read, and then
                    // copied to the chapter's anchor children.
                    res.HeadIsParsed = true;
                    res.ContentIsParsed = true;
                    res.CopyParseInfoToAnchorChildren();
                }
            }
        }

        /// <summary>
        /// Writes the layout that DeserializeChapter reads. The per-path lock covers both deleting
        /// the old file and writing the new one.
        /// </summary>
        private void SerializeChapter(Chapter chapter, string path, IBookData book, bool forceOverwrite)
        {
            bool exists = FileWorker.Exists(path);
            object pathLock;
            lock (_chapterPathLocks)
            {
                if (!_chapterPathLocks.ContainsKey(path))
                {
                    _chapterPathLocks[path] = new object();
                }
                pathLock = _chapterPathLocks[path];
            }
            lock (pathLock)
            {
                if (exists)
                {
                    if (forceOverwrite)
                    {
                        DeleteFile(path);
                    }
                    else
                    {
                        try
                        {
                            Chapter c = new Chapter(epub, chapter.SpineItem, ctx);
                            DeserializeChapter(c, path, book);
                        }
                        catch
                        { }
                    }
                }
                using (Stream stream = book.OpenWriteStream(path))
                {
                    using (BinaryWriter bw = new BinaryWriter(stream))
                    {
                        SerializeString(bw, chapter.ZipPath);
                        SerializeString(bw, chapter.BodyClass);
                        SerializeString(bw, chapter.BodyStyle);
                        bw.Write(chapter.HasTables);
                        bw.Write(chapter.css.Count);
                        foreach (ContentItem ci in chapter.css)
                        {
                            SerializeString(bw, ci.ZipPath);
                        }
                        bw.Write(chapter.images.Count);
                        foreach (ImageData id in chapter.images)
                        {
                            SerializeString(bw, id.Image.ZipPath);
                            bw.Write(id.InputPosition);
                            bw.Write(id.OriginalHeight);
                            bw.Write(id.OriginalWidth);
                        }
                        bw.Write(chapter.links.Count);
                        foreach (Chapter l in chapter.links)
                        {
                            SerializeString(bw, l.ZipPath);
                        }
                        bw.Write(chapter.scripts.Count);
                        foreach (ContentItem l in chapter.scripts)
                        {
                            SerializeString(bw, l.ZipPath);
                        }
                        List<HtmlAnchor> anchs = chapter.GetAnchors();
                        bw.Write(anchs.Count);
                        foreach (HtmlAnchor ha in anchs)
                        {
                            SerializeString(bw, ha.Id);
                            bw.Write(ha.FilePosition);
                        }
                        stream.Flush();
                        stream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Reads a processed file into a new ProcessedChapter whose chunks hold file offsets
        /// instead of HTML. With checkOnly the chunk records are read but no chunks are built,
        /// which checks the header and file length for SerializeProcessed. A missing file yields
        /// null.
        /// </summary>
        private ProcessedChapter DeserializeProcessed(Chapter ch, string path, IBookData book, bool checkOnly)
        {
            if (!FileWorker.Exists(path))
            {
                return null;
            }
            object pathLock;
            lock (_chapterPathLocks)
            {
                if (!_chapterPathLocks.ContainsKey(path))
                {
                    _chapterPathLocks[path] = new object();
                }
                pathLock = _chapterPathLocks[path];
            }
            lock (pathLock)
            {
                using (Stream stream = book.OpenReadStream(path))
                {
                    ProcessedChapter res = new ProcessedChapter(ctx, ch, ctx.PaginationScriptsLen);
                    using (BinaryReader br = new BinaryReader(new BufferedStream(stream)))
                    {
                        int w = br.ReadInt32();
                        int h = br.ReadInt32();
                        res.UpdateProcessedDimensions(w, h);
                        res.InlinedHeadContent = DeserializeString(br);
                        res.ChapterHtmlStart = DeserializeString(br);
                        res.UniqueCssClassName = DeserializeString(br);
                        res.WordCount = br.ReadInt32();
                        res.UsesSoftHyphenation = br.ReadBoolean();
                        // Each chunk record holds eight Int32 values. The local names differ from
                        // the fields SerializeProcessed writes; by position they are image page
                        // count, inlined image length, offset in chapter, length, serialized HTML
                        // length, HTML start offset, table count and word count.
                        int chunkc = br.ReadInt32();
                        int strIndexCalc = 0, strIndexStart = 0;
                        int wordsPassed = 0;
                        for (int i = 0; i < chunkc; i++)
                        {
                            int chunkLen = br.ReadInt32();
                            int chunkOffset = br.ReadInt32();
                            int chunkPageCount = br.ReadInt32();
                            int chunkImgPageCount = br.ReadInt32();
                            strIndexCalc = br.ReadInt32();
                            strIndexStart = br.ReadInt32();
                            int tableCount = br.ReadInt32();
                            int wcnt = br.ReadInt32();
                            if (!checkOnly)
                            {
                                // Passed by position, so offset in chapter, inlined image length,
                                // image page count, HTML start offset and length reach the
                                // matching constructor parameters.
                                PersistedChapterChunk chnk = new PersistedChapterChunk(chunkPageCount, chunkOffset, chunkLen, strIndexStart, chunkImgPageCount, path, book, wcnt, this);
                                chnk.TableCount = tableCount;
                                // WordCountOffset is the running total of the word counts of
                                // earlier chunks: counts of 100 and 250 give offsets 0 and 100.
                                chnk.WordCountOffset = wordsPassed;
                                wordsPassed += wcnt;
                                res.AddChunk(chnk);
                            }
                        }
                        // The last chunk's HTML must end exactly at the end of the file. A start
                        // offset of 61 plus a serialized length of 7 requires a 68-byte file; any
                        // other length throws.
                        if (br.BaseStream.Length != strIndexCalc + strIndexStart)
                        {
                            throw new PersistentCacheException("file is corrupted");
                        }
                    }
                    return res;
                }
            }
        }

        /// <summary>
        /// Writes a processed chapter unless forceOverwrite is off and an existing file already
        /// passes the checkOnly read. Exceptions propagate to CacheProcessedChapter, which deletes
        /// the file.
        /// </summary>
        private void SerializeProcessed(ProcessedChapter chapter, string path, IBookData book, bool forceOverwrite)
        {
            if (FileWorker.Exists(path))
            {
                if (forceOverwrite)
                {
                    DeleteFile(path);
                }
                else
                {
                    try
                    {
                        if (DeserializeProcessed(chapter.OriginalChapter, path, book, true) != null)
                        {
                            return;
                        }
                    }
                    catch
                    { }
                }
            }
            // The dimensions are captured before writing and compared at every chunk record; a
            // change, or an invalidated chapter, aborts the write.
            int origW = chapter.ProcessedWidth;
            int origH = chapter.ProcessedHeight;
            object pathLock;
            lock (_chapterPathLocks)
            {
                if (!_chapterPathLocks.ContainsKey(path))
                {
                    _chapterPathLocks[path] = new object();
                }
                pathLock = _chapterPathLocks[path];
            }
            lock (pathLock)
            {
                using (Stream stream = book.OpenWriteStream(path))
                {
                    using (BufferedStream bs = new BufferedStream(stream))
                    {
                        using (BinaryWriter bw = new BinaryWriter(bs))
                        {
                            bw.Write(origW);
                            bw.Write(origH);
                            // heady, htmly and class1 are running byte totals of the three
                            // serialized strings, and GetSerializedStringLen matches what
                            // SerializeString writes.
                            int heady = GetSerializedStringLen(chapter.InlinedHeadContent);
                            SerializeString(bw, chapter.InlinedHeadContent);
                            int htmly = heady + GetSerializedStringLen(chapter.ChapterHtmlStart);
                            SerializeString(bw, chapter.ChapterHtmlStart);
                            int class1 = htmly + GetSerializedStringLen(chapter.UniqueCssClassName);
                            SerializeString(bw, chapter.UniqueCssClassName);
                            bw.Write(chapter.WordCount);
                            bw.Write(chapter.UsesSoftHyphenation);
                            ProcessedChapterChunk[] all = chapter.GetChunks();
                            bw.Write(all.Length);
                            int pos = 0;
                            // headerLen is where the first chunk's HTML begins: the three strings,
                            // four Int32 values (width, height, word count, chunk count), one bool
                            // byte and 32 bytes per chunk record. Three empty strings and one
                            // chunk give 12 + 16 + 1 + 32 = 61.
                            int headerLen = class1 + (sizeof(int) * 4) + sizeof(bool) + (all.Length * (sizeof(int) * 8)); // dimensions, word count, hyphenation flag, chunk count + chunk fields
                            foreach (ProcessedChapterChunk ci in all)
                            {
                                bw.Write(ci.ImagePageCount);
                                bw.Write(ci.InlinedImageLength);
                                bw.Write(ci.OffsetInChapter);
                                bw.Write(ci.Length);
                                int len = GetSerializedStringLen(ci.Html);
                                bw.Write(len);
                                // pos adds up the serialized HTML lengths, so each record points
                                // at the length prefix of its own string, which is where
                                // PersistedChapterChunk.LoadHtml seeks.
                                bw.Write(headerLen + pos);
                                bw.Write(ci.TableCount);
                                bw.Write(ci.WordCount);
                                pos += len;
                                if (chapter.IsInvalidated || origW != chapter.ProcessedWidth || origH != chapter.ProcessedHeight)
                                {
                                    throw new PersistentCacheException("chapter reprocessed while being persisted");
                                }
                            }
                            // The HTML strings follow all records, in the same chunk order, which
                            // keeps the computed offsets valid.
                            foreach (ProcessedChapterChunk ci in all)
                            {
                                SerializeString(bw, ci.Html);
                            }
                            bs.Flush();
                            stream.Flush();
                            stream.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null and empty both take only the 4-byte length; any other string takes its UTF-8 byte
        /// count plus 4, so abc takes 7.
        /// </summary>
        private int GetSerializedStringLen(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return sizeof(int);
            }
            return Encoding.UTF8.GetByteCount(s) + sizeof(int);
        }

        /**
         * String serialization/deserialization
         */
        private void SerializeString(BinaryWriter bw, string s)
        {
            // Writes an Int32 UTF-8 byte count followed by the bytes; null and empty both become a
            // bare 0.
            int n = (s != null) ? Encoding.UTF8.GetByteCount(s) : 0;
            bw.Write(n);
            if (n > 0)
            {
                bw.Write(Encoding.UTF8.GetBytes(s));
            }
        }

        /// <summary>
        /// A zero or negative count returns null without reading further, so empty strings come
        /// back as null.
        /// </summary>
        private string DeserializeString(BinaryReader br)
        {
            int n = br.ReadInt32();
            if (n > 0)
            {
                byte[] b = br.ReadBytes(n);
                return Encoding.UTF8.GetString(b, 0, b.Length);
            }
            return null;
        }
    }
}

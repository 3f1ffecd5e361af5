/*
 * Adds caching to chapter processing. Raw chapter text is kept in a string cache keyed by zip
 * path, while resource bytes, parsed CSS and re-encoded images share one byte cache keyed by their
 * path. Re-encoded images are tracked in a list, so a margin or screen-size change reported by the
 * base class can drop them from the cache. Images whose re-encoding failed or did not make them
 * smaller are listed so that later calls return the stored bytes. A per-stylesheet flag marks its
 * cached bytes as already parsed, and loading the stylesheet afresh clears that flag.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Reader.Words;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
    public abstract class CachedChapterProcessor<T> : ChapterProcessor<T>
    {
        /// <summary>
        /// Gif images, and png images when DontOptimizePng is set, at or below this many bytes are
        /// returned unchanged; larger ones go on to re-encoding.
        /// </summary>
        private const long MaxNotOptimizedImageSize = 409600L;
        private readonly StringByteLimitCache chapterCache = new StringByteLimitCache();
        private readonly ByteArrayLimitCache contentCache = new ByteArrayLimitCache();
        private readonly List<string> optimizedImages = new List<string>();
        private readonly List<string> dontOptimize = new List<string>();
        private readonly Dictionary<string, bool> alreadyParsedCss = new Dictionary<string, bool>();

        public CachedChapterProcessor(EpubContainer epub, IEpubColorConfig colors, IStaticResourcesProvider resProvider, IMD5HashCalculator hash, ISimpleIO io, IWordSplitStrategy wordSplit)
            : base(epub, colors, resProvider, hash, io, wordSplit)
        {
        }

        public override bool UpdateMargins(int top, int side)
        {
            var res = base.UpdateMargins(top, side);
            // When the base reports a change, the cached re-encoded images are dropped so the next
            // OptimizeImage call encodes them again.
            if (res)
                DiscardOptimizedImages();
            return res;
        }

        public override bool UpdateScreenSize(int w, int h)
        {
            var res = base.UpdateScreenSize(w, h);
            if (res)
                DiscardOptimizedImages();
            return res;
        }

        protected override string GetChapterContent(Chapter c)
        {
            var sw = new Stopwatch();
            sw.Start();
            string res = null;
            try
            {
                // A null raw content is stored with size zero and is read back as a miss, so it is
                // loaded again next time.
                res = chapterCache.Get(c.ZipPath);
                if (res != null)
                    return res;
                res = c.GetRawContent();
                chapterCache.Put(c.ZipPath, res);
                return res;
            }
            finally
            {
                sw.Stop();
            }
        }

        protected override byte[] GetContent(string src)
        {
            var sw = new Stopwatch();
            sw.Start();
            byte[] res = null;
            try
            {
                res = contentCache.Get(src);
                if (res != null)
                    return res;
                res = base.GetContent(src);
                // A miss means no parsed version of this src is cached, so the flag is cleared and
                // the next ParseCss parses it again instead of returning it unchanged.
                alreadyParsedCss.Remove(src);
                contentCache.Put(src, res);
                return res;
            }
            finally
            {
                sw.Stop();
            }
        }

        private void DiscardOptimizedImages()
        {
            lock (this.optimizedImages)
            {
                foreach (var image in this.optimizedImages)
                {
                    contentCache.Remove(image);
                }
                optimizedImages.Clear();
            }
        }

        public override byte[] OptimizeImage(ContentItem image, ImageSize size, T decoded)
        {
            if (image.MediaType.Contains("gif") || (DontOptimizePng && image.MediaType.Contains("png")))
            {
                if (epub.GetContentLength(image.ArchivePath) <= MaxNotOptimizedImageSize)
                    return epub.GetContent(image.ArchivePath);
            }

            bool dontOptThis = false;
            lock (this.optimizedImages)
            {
                // An image listed as optimized but already evicted from the byte cache is unlisted
                // and encoded again.
                if (optimizedImages.Contains(image.ArchivePath))
                {
                    var cached = contentCache.Get(image.ArchivePath);
                    if (cached != null)
                        return cached;
                    optimizedImages.Remove(image.ArchivePath);
                }

                dontOptThis = this.dontOptimize.Contains(image.ArchivePath);
            }

            if (dontOptThis)
                return epub.GetContent(image.ArchivePath);

            var sw = new Stopwatch();
            sw.Start();
            try
            {
                byte[] content = null;
                // Raw bytes are read only when no decoded image was passed in.
                if (decoded == null)
                    content = epub.GetContent(image.ArchivePath);
                using (var encoder = Decoder.GetWriteable(decoded, content))
                using (var stream = new MemoryStream())
                {
                    encoder.SaveJpeg(stream, size.Width, size.Height, 0, 70);
                    var res = stream.ToArray();
                    lock (this.optimizedImages)
                    {
                        // The output is cached only if it is smaller than the item's recorded
                        // size. Otherwise the image is added to dontOptimize; this call still
                        // returns the new encoding, and later calls return the original bytes.
                        if (res.Length < image.Size)
                        {
                            contentCache.Put(image.ArchivePath, res);
                            optimizedImages.Add(image.ArchivePath);
                        }
                        else
                        {
                            dontOptimize.Add(image.ArchivePath);
                        }
                    }
                    sw.Stop();
                    return res;
                }
            }
            catch (Exception)
            {
                // Any failure while encoding marks the image so it is not tried again, and the
                // original bytes are returned.
                lock (this.optimizedImages)
                {
                    dontOptimize.Add(image.ArchivePath);
                }
                return epub.GetContent(image.ArchivePath);
            }
        }

        protected override string ParseCss(string src, string original)
        {
            // A src already marked returns original unchanged. The mark is set below, after the
            // parsed text is stored in the byte cache under the same src, and GetContent clears it
            // when it reloads that src.
            if (alreadyParsedCss.ContainsKey(src))
                return original;

            var parsed = base.ParseCss(src, original);
            contentCache.Put(src, Encoding.UTF8.GetBytes(parsed));
            alreadyParsedCss[src] = true;
            return parsed;
        }

        public override void Dispose()
        {
            // Base disposal runs first, then both caches are emptied.
            base.Dispose();
            chapterCache.Clear();
            contentCache.Clear();
        }
    }
}

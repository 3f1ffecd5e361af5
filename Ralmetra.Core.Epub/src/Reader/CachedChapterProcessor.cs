/*
 * Adds memory caching on top of ChapterProcessor. Chapter markup is kept in a character-limited
 * cache keyed by zip path. Resource bytes, processed CSS and re-encoded images share a
 * byte-limited cache. Images are re-encoded to the requested size as JPEG once, and the result is
 * reused. Raw archive bytes are returned instead when the format is exempt, the encoding fails or
 * the result is not smaller. A reported screen size change discards the re-encoded images.
 */
using System;
using Ralmetra.Core.Epub.Reader.Container;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
    public abstract class CachedChapterProcessor<T> : ChapterProcessor<T>
    {
        /// <summary>
        /// Both caches use the default limit: about 512 K characters of chapter text and 512 KB of
        /// resources.
        /// </summary>
        private StringByteLimitCache chapterCache = new StringByteLimitCache();
        private ByteArrayLimitCache contentCache = new ByteArrayLimitCache();

        /// <summary>
        /// optimizedImages lists paths whose contentCache entry holds a re-encoded image, and
        /// dontOptimize lists paths always served raw. Both are guarded by locking optimizedImages.
        /// </summary>
        private List<string> optimizedImages = new List<string>();
        private List<string> dontOptimize = new List<string>();

        /// <summary>
        /// Marks src keys whose contentCache entry already holds processed CSS rather than the raw
        /// file.
        /// </summary>
        private readonly Dictionary<string, bool> alreadyParsedCss = new Dictionary<string, bool>();

        public CachedChapterProcessor(EpubContainer epub, IEpubColorConfig colors, IStaticResourcesProvider resProvider, IMD5HashCalculator hash) : base(epub, colors, resProvider, hash)
        {
        }

        public override bool UpdateScreenSize(int w, int h)
        {
            var result = base.UpdateScreenSize(w, h);
            if (result)
            {
                // Runs only when the base reports a change, since the cached re-encodings were
                // sized for the old screen.
                DiscardOptimizedImages();
            }
            return result;
        }

        protected override string GetChapterContent(Chapter c)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string result = null;
            try
            {
                result = chapterCache.Get(c.ZipPath);
                if (result != null)
                    return result;
                result = c.GetRawContent();
                chapterCache.Put(c.ZipPath, result);
                return result;
            }
            finally
            {
                sw.Stop();
            }
        }
        
        protected override byte[] GetContent(string src)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            byte[] result = null;
            try
            {
                result = contentCache.Get(src);
                if (result != null)
                    return result;
                result = base.GetContent(src);
                // Freshly loaded bytes are raw, so the processed-CSS mark is cleared and ParseCss
                // processes them again after an eviction.
                alreadyParsedCss.Remove(src);
                contentCache.Put(src, result);
                return result;
            }
            finally
            {
                sw.Stop();
            }
        }

        private void DiscardOptimizedImages()
        {
            lock (optimizedImages)
            {
                foreach (var image in optimizedImages)
                {
                    contentCache.Remove(image);
                }
                optimizedImages.Clear();
            }
        }
        
        public override byte[] OptimizeImage(ContentItem image, ImageSize size, T decoded)
        {
            // GIF files, and PNG files when DontOptimizePng is set, are returned untouched if they
            // are at most 409 600 bytes; larger ones fall through to re-encoding.
            if (image.MediaType.Contains("gif") || (this.DontOptimizePng && image.MediaType.Contains("png")))
            {
                if (epub.GetContentLength(image.ZipPath) <= 400 * 1024)
                {
                    return epub.GetContent(image.ZipPath);
                }
            }
            bool dontOptimizeInvarVar = false;
            lock(optimizedImages)
            {
                // A remembered path whose bytes were evicted is forgotten and re-encoded below.
                if (optimizedImages.Contains(image.ZipPath))
                {
                    var cached = contentCache.Get(image.ZipPath);
                    if (cached != null)
                        return cached;
                    else
                        optimizedImages.Remove(image.ZipPath);
                }
                dontOptimizeInvarVar = dontOptimize.Contains(image.ZipPath);
            }
            if (dontOptimizeInvarVar)
                return epub.GetContent(image.ZipPath);

            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                byte[] buffer = null;
                // The raw file is read only when no decoded image was supplied.
                if (decoded == null)
                {
                    buffer = epub.GetContent(image.ZipPath);
                }

                using (var jpeg = Decoder.GetWriteable(decoded, buffer))
                using (var output = new MemoryStream())
                {
                        jpeg.SaveJpeg(output, size.Width, size.Height, 0, 70);
                        var res = output.ToArray();
                        lock (optimizedImages)
                        {
                            // The result is cached only when it is smaller than the original.
                            // Otherwise the path is marked raw-only: this call still returns the
                            // re-encoded bytes, but later calls return the stored file.
                            if (res.Length < image.Size)
                            {
                                contentCache.Put(image.ZipPath, res);
                                optimizedImages.Add(image.ZipPath);
                            }
                            else
                            {
                                dontOptimize.Add(image.ZipPath);
                            }
                        }
                    sw.Stop();
                    return res;
                }
            }
            catch (Exception)
            {
                // Any failure marks the path raw-only and falls back to the stored file.
                lock (optimizedImages)
                {
                    dontOptimize.Add(image.ZipPath);
                }
                return epub.GetContent(image.ZipPath);
            }
        }
        
        protected override string ParseCss(string src, string original)
        {
            // A marked src means original came from contentCache already processed, so it is
            // returned as is. Otherwise the processed text replaces the raw bytes under src, so
            // later GetContent calls return it.
            if (alreadyParsedCss.ContainsKey(src))
                return original;
            var res = base.ParseCss(src, original);
            contentCache.Put(src, Encoding.UTF8.GetBytes(res));
            alreadyParsedCss[src] = true;
            return res;
        }
        
        public override void Dispose()
        {
            base.Dispose();
            // Both caches are emptied after the base dispose.
            chapterCache.Clear();
            contentCache.Clear();
        }
    }
    
}

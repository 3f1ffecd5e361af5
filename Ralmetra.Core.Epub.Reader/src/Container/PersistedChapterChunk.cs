/*
 * A chapter chunk whose HTML is kept in a cache file rather than in memory. The constructor
 * records the file path, where the chunk's record starts and its HTML length. The HTML is read on
 * the first access to Html or when LoadHtml is called. Length returns the stored length without
 * loading anything.
 */
using System;
using System.IO;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class PersistedChapterChunk : ProcessedChapterChunk
    {
        private Int32 htmlLen;
        private Int32 streamOffset;
        private String path;
        private IBookData book;
        private PersistentChapterCache cache;

        public override Int32 Length
        {
            get
            {
                return htmlLen;
            }
        }

        public override String Html
        {
            get
            {
                if (base.Html == null)
                {
                    LoadHtml();
                }
                return base.Html;
            }
            internal set
            {
                base.Html = value;
            }
        }

        internal Boolean HtmlIsLoaded
        {
            get
            {
                return base.Html != null;
            }
        }

        internal PersistedChapterChunk(Int32 offset, Int32 imageLen, Single imagePages, Int32 streamOffset, Int32 len, String path, IBookData book, Int32 wc, PersistentChapterCache cache)
            : base(offset, imageLen, imagePages, wc)
        {
            this.streamOffset = streamOffset;
            this.path = path;
            this.htmlLen = len;
            this.cache = cache;
            this.book = book;
        }

        internal void LoadHtml()
        {
            // Locking on the shared cache object runs loads of chunks that share it one at a time.
            // The check inside the lock skips a reload that another thread has just finished.
            lock (cache)
            {
                if (!String.IsNullOrEmpty(base.Html)) return; // someone completed the loading in the meantime

                using (Stream s = book.OpenReadStream(path))
                {
                    s.Seek(streamOffset, SeekOrigin.Begin);
                    using (BinaryReader br = new BinaryReader(s))
                    {
                        // Each record is a little-endian Int32 byte count followed by that many
                        // UTF-8 bytes, starting at streamOffset.
                        Int32 bufLen = br.ReadInt32();
                        if (bufLen == 0)
                        {
                            base.Html = String.Empty; // stop infinite loading
                        }
                        byte[] buf = br.ReadBytes(bufLen);
                        base.Html = Encoding.UTF8.GetString(buf, 0, buf.Length);
                    }
                }
            }
        }
    }
}

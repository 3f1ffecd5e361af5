/*
 * Holds a chapter's processed HTML split into chunks and builds full XHTML documents from it, for
 * one chunk or the whole chapter, with the wrapper inlining head content, a pagination header and
 * the content div. A current-chunk index drives navigation, and chapter positions map to chunks
 * through each chunk's byte offset. Page totals and per-chunk page offsets are estimated from a
 * bytes-per-page ratio that is refined whenever a chunk's real page count is reported. On a layout
 * change, Reprocess rewrites the inline styles of img and table tags and records the new size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralmetra.Core.Epub.Reader.Container
{
    [Obsolete("Please use SimpleProcessedChapter")]
    public class ProcessedChapter
    {
        /// <summary>
        /// When true, WriteHtmlHead emits the XML declaration and DOCTYPE unless ChapterHtmlStart
        /// already begins with or contains them.
        /// </summary>
        static bool ForceXmlDeclaration = false;
        /// <summary>
        /// Matches "&lt;table" plus one or more following characters that are neither '&gt;' nor a
        /// backslash, which is the opening tag up to its closing bracket.
        /// </summary>
        private static readonly Regex tableRegex = new Regex("<table[^\\\\>]+");
        internal const string TABLE_MARKER = "table-style-old";
        internal const string TABLE_EMPTY_STYLE = "empty";
        internal const string TABLE_STYLE_TEMPLATE = "width:{0}px !important; table-layout:fixed !important";
        /// <summary>
        /// Captures the value of the table-style-old attribute, which ResizeTables treats as the
        /// table's original style.
        /// </summary>
        private static readonly Regex tableStyleRegex = new Regex(TABLE_MARKER + "='(?<STYLE>[^']+)'");

        private static readonly Regex imgRegex = new Regex("<img[^\\\\>]+");
        internal const string ATR_IMG_SRC_ORIGINAL = "epub-src";
        /// <summary>
        /// Captures the epub-src attribute, the image's archive path, which is used to look up its
        /// original size.
        /// </summary>
        private static readonly Regex epubSrcRegex = new Regex(ATR_IMG_SRC_ORIGINAL + "='(?<SRC>[^\\']+)'");
        private static readonly Regex styleRegex = new Regex("style='(?<STYLE>[^']+)'");
        private IChapterHtmlWrapper processor;
        /// <summary>
        /// Length of the pagination scripts; it is used only as a starting capacity for the HTML
        /// builders.
        /// </summary>
        private int inlinedPaginationStuffLen;

        internal const string XML_DECLARATION = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        internal const string DOCTYPE_DECLARATION = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\" \"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\">\"";
        public Chapter OriginalChapter { get; private set; }
        public int ProcessedWidth { get; private set; }
        public int ProcessedHeight { get; private set; }

        /// <summary>
        /// Sets both values under resizeLock so that two concurrent updates cannot interleave.
        /// </summary>
        public void UpdateProcessedDimensions(int w, int h)
        {
            lock (resizeLock)
            {
                this.ProcessedHeight = h;
                this.ProcessedWidth = w;
            }
        }
        private readonly object resizeLock = new object();
        /// <summary>
        /// Estimated text bytes per page; it stays 1000 until a chunk's real page count is reported
        /// through UpdatePageCount.
        /// </summary>
        private float bytesPerPage = 1000;

        internal ProcessedChapter(IChapterHtmlWrapper processor, Chapter c, int len)
        {
            this.processor = processor;
            this.OriginalChapter = c;
            this.inlinedPaginationStuffLen = len;
        }

        /// <summary>
        /// Volatile because SerializeProcessed reads it during a write and aborts if it turns true.
        /// </summary>
        private volatile bool invalidated = false;

        public bool IsInvalidated
        {
            get { return this.invalidated; }
        }

        public void InvalidateContent()
        {
            this.invalidated = true;
        }

        public void ReprocessPosition(int pos)
        {
            // Resizes images and tables only in the chunk holding pos, then marks the whole
            // chapter invalid so that a later Reprocess covers the remaining chunks.
            if (!OriginalChapter.NeedsProcessingOnRotate) return;
            ProcessedChapterChunk c = this.GetChunkForPosition(pos);
            var config = processor.CurrentConfig;
            int width = processor.GetEffectiveWidth(config);
            int height = processor.GetEffectiveHeight(config);
            // Both margins are subtracted from the height: a TopBottomMargin of 20 leaves 860 of
            // an effective height of 900.
            int topBottomMargins = config.TopBottomMargin*2;
            ResizeAllImages(c, width, height, topBottomMargins);
            this.ResizeTables(c, width);
            if (this.chunks.Count > 0)
            {
                this.InvalidateContent();
            }
        }

        public int WordCount { get; internal set; }
        public bool UsesSoftHyphenation { get; internal set; }

        public void Reprocess()
        {
            if (!OriginalChapter.NeedsProcessingOnRotate)
            {
                this.invalidated = false;
                return;
            }

            var chunksShrunk = new List<int>();
            var config = processor.CurrentConfig;
            int width = processor.GetEffectiveWidth(config);
            int height = processor.GetEffectiveHeight(config);
            int topBottomMargins = config.TopBottomMargin*2;
            // A chunk is resized at most once per pass, even when it holds several of the
            // chapter's images; chunks with no listed image keep their img styles.
            foreach (var i in this.OriginalChapter.Images)
            {
                var chunkIdx = GetChunkIndexForPosition(i.InputPosition);
                if (!chunksShrunk.Contains(chunkIdx))
                {
                    chunksShrunk.Add(chunkIdx);
                    ResizeAllImages(chunks[chunkIdx], width, height, topBottomMargins);
                }
            }

            foreach (var c in this.chunks)
            {
                if (c.TableCount > 0)
                {
                    this.ResizeTables(c, width);
                }
            }
            this.invalidated = false;
            // The size is recorded last, after all HTML rewriting. SerializeProcessed compares it
            // with the size it captured to detect a reprocess.
            UpdateProcessedDimensions(width, height);
        }

        private void ResizeTables(ProcessedChapterChunk chunk, int w)
        {
            var m = tableRegex.Match(chunk.Html);
            if (!m.Success) return;
            int coff = 0;
            var sb = new StringBuilder(chunk.Html.Length + 10);
            do
            {
                sb.Append(chunk.Html.Substring(coff, m.Index - coff));
                var s = tableStyleRegex.Match(m.Value).Groups["STYLE"].Value;
                string newStyle = string.Format(TABLE_STYLE_TEMPLATE, w);
                // Unless the marker holds "empty", the original style is kept in front. With
                // "color:red" and a w of 600 this yields style='color:red;width:600px !important;
                // table-layout:fixed !important'. Only an existing style attribute is replaced.
                if (s != TABLE_EMPTY_STYLE)
                {
                    if (!s.EndsWith(";")) s += ";";
                    newStyle = s + newStyle;
                }
                var repl = styleRegex.Replace(m.Value, string.Format("style='{0}'", newStyle));
                sb.Append(repl);
                coff = m.Index + m.Length;
                m = m.NextMatch();
            } while (m != null && m.Length > 0);
            sb.Append(chunk.Html.Substring(coff, chunk.Html.Length - coff));
            // Text between and after the matches is copied unchanged, so only the matched opening
            // tags differ in the new Html.
            chunk.Html = sb.ToString();
        }

        private void ResizeAllImages(ProcessedChapterChunk chunk, int w, int h, int topMargins)
        {
            var m = imgRegex.Match(chunk.Html);
            if (!m.Success) return;
            int coff = 0;
            var sb = new StringBuilder(chunk.Html.Length + 10);
            do
            {
                sb.Append(chunk.Html.Substring(coff, m.Index - coff));
                var imagePath = epubSrcRegex.Match(m.Value).Groups["SRC"].Value;
                if (string.IsNullOrEmpty(imagePath))
                {
                    // When this tag has no epub-src, the first epub-src anywhere in the chunk is
                    // used instead.
                    imagePath = epubSrcRegex.Match(chunk.Html).Groups["SRC"].Value;
                }
                ImageData dim = this.OriginalChapter.GetImage(imagePath);
                ImageSize sz = null;
                if (dim == null)
                {
                    // An image the chapter does not know fills the whole area: w 600, h 900 and
                    // margins of 40 give width:600px; height:860px.
                    sz = new ImageSize { Height = h - topMargins, Width = w };
                }
                else
                {
                    sz = dim.FitToScreen(w, h - topMargins);
                }
                var style = string.Format("style='width:{0}px; height:{1}px'", sz.Width, sz.Height);
                // The style attribute is replaced when present; otherwise the new style is
                // appended after the tag text.
                var repl = styleRegex.IsMatch(m.Value) ? styleRegex.Replace(m.Value, style) : (m.Value + " " + style);
                sb.Append(repl);
                coff = m.Index + m.Length;
                m = m.NextMatch();
            } while (m != null && m.Length > 0);
            sb.Append(chunk.Html.Substring(coff, chunk.Html.Length - coff));
            chunk.Html = sb.ToString();
        }

        public string GetHead()
        {
            // The capacity counts two characters per head content character plus the pagination
            // length; it is only a hint for the StringBuilder.
            var sb = new StringBuilder(inlinedPaginationStuffLen + (this.InlinedHeadContent != null ? this.InlinedHeadContent.Length * 2 : 0));
            WriteHead(sb);
            return sb.ToString();
        }

        public string GetWholeHtml()
        {
            var sb = new StringBuilder(inlinedPaginationStuffLen + (this.InlinedHeadContent != null ? this.InlinedHeadContent.Length * 2 : 0) + TotalBodyBytes);
            WriteHtmlHead(sb);
            WriteHtmlBodyStart(sb);
            //now dump chunks
            foreach (var c in chunks)
            {
                // Each chunk's HTML is written on its own line, in list order, between the body
                // start and the body end.
                sb.AppendLine(c.Html);
            }
            WriteHtmlBodyEnd(sb);
            return sb.ToString();
        }

        public string GetCurrentChunkHtml()
        {
            return GetChunkHtml(this.CurrentChunk);
        }

        public string GetChunkHtml(ProcessedChapterChunk chunk)
        {
            var sb = new StringBuilder(inlinedPaginationStuffLen + (this.InlinedHeadContent != null ? this.InlinedHeadContent.Length * 2 : 0) + chunk.Length);
            WriteHtmlHead(sb);
            WriteHtmlBodyStart(sb);
            sb.AppendLine(chunk.Html);
            WriteHtmlBodyEnd(sb);
            return sb.ToString();
        }

        public int TotalPages { get; private set; }

        public void UpdatePageCount(int currChunkPages)
        {
            // Reporting the same count again for an already measured chunk changes nothing.
            if (CurrentChunk.PageCountIsKnown && CurrentChunk.ActualPageCount == currChunkPages) return;
            // Image pages are excluded so the ratio reflects text only. For example, 12 pages with
            // 2 image pages and a TextLength of 20000 give 10 text pages and 2000 bytes per page.
            float knownPages = currChunkPages - CurrentChunk.ImagePageCount;
            float knownTextLen = CurrentChunk.TextLength;
            CurrentChunk.PageCountIsKnown = true;
            CurrentChunk.ActualPageCount = currChunkPages;
            for (int i = 0; i < chunks.Count; i++)
            {
                if (this.currChunkIdx == i) continue;
                var chunk = chunks[i];
                if (!chunk.PageCountIsKnown) continue;
                knownPages += chunk.ActualPageCount - chunk.ImagePageCount;
                knownTextLen += chunk.TextLength;
            }
            // Without any known text page, the previous ratio is kept, which avoids a division by
            // zero.
            if (knownPages > 0)
            {
                bytesPerPage = knownTextLen / knownPages;
            }
            // Once every chunk's text has been measured, the sum of known text pages plus all image pages is used directly.
            if (knownTextLen < this.TotalTextBytes)
            {
                // For example, with 2000 bytes per page, TotalTextBytes of 50000 and
                // TotalImagePages of 3, TotalPages is 3 + 25 = 28. At least 1 is always reported.
                TotalPages = (int)Math.Max(1, TotalImagePages + Math.Round(TotalTextBytes / bytesPerPage));
            }
            else
            {
                TotalPages = (int)Math.Max(1, knownPages + TotalImagePages);
            }
            UpdatePageOffsets();
        }

        private void UpdatePageOffsets()
        {
            //first page in chunk 0 is 0:
            for (int i = 1; i < chunks.Count; i++)
            {
                var chunk = chunks[i];
                var prev = chunks[i - 1];
                if (prev.PageCountIsKnown)
                {
                    // A measured chunk contributes its real page count. Others contribute image
                    // pages plus a rounded text estimate: offset 0, 2 image pages and 6000 text
                    // bytes at 2000 bytes per page give the next chunk an offset of 0+2+3=5.
                    chunk.PageOffsetInChapter = prev.PageOffsetInChapter + prev.ActualPageCount;
                }
                else
                {
                    chunk.PageOffsetInChapter = prev.PageOffsetInChapter + prev.ImagePageCount + (int)Math.Round(prev.TextLength / bytesPerPage);
                }
            }
        }

        /// <summary>
        /// Only clears the measured flags; bytesPerPage, TotalPages and the page offsets keep their
        /// values until the next UpdatePageCount.
        /// </summary>
        public void ResetPageCount()
        {
            foreach (var c in chunks)
            {
                c.PageCountIsKnown = false;
            }
        }

        private void WriteHead(StringBuilder sb)
        {
            sb.AppendLine("<head>");
            if (!string.IsNullOrEmpty(this.InlinedHeadContent))
            {
                processor.InlineHead(sb, this.InlinedHeadContent);
            }
            // The unique class name is chosen lazily at the first head write and reused
            // afterwards, unless EnsureCssClassNameUniqueness picks a new one.
            if (string.IsNullOrEmpty(this.UniqueCssClassName))
            {
                this.UniqueCssClassName = this.SelectUniqueName(allCssClassNames);
            }

            processor.InlinePaginationHeader(sb, this.UniqueCssClassName);

            sb.AppendLine("</head>");
        }

        private void WriteHtmlHead(StringBuilder sb)
        {
            if (ForceXmlDeclaration)
            {
                var outputXml = string.IsNullOrEmpty(this.ChapterHtmlStart) || !this.ChapterHtmlStart.StartsWith("<?xml");
                var outputDoctype = string.IsNullOrEmpty(this.ChapterHtmlStart) || !this.ChapterHtmlStart.Contains("<!DOCTYPE");
                if (outputXml)
                {
                    sb.AppendLine(XML_DECLARATION);
                }
                if (outputDoctype)
                {
                    sb.AppendLine(DOCTYPE_DECLARATION);
                }
            }

            // Written verbatim ahead of the head; a null value produces an empty line.
            sb.AppendLine(this.ChapterHtmlStart);
            WriteHead(sb);
        }

        private void WriteHtmlBodyStart(StringBuilder sb)
        {
            sb.Append("<body");
            // Each attribute is written only when the parsed chapter has a non-empty value for it.
            if (!string.IsNullOrEmpty(OriginalChapter.BodyClass))
            {
                sb.AppendFormat(" class='{0}'", OriginalChapter.BodyClass);
            }
            if (!string.IsNullOrEmpty(OriginalChapter.BodyStyle))
            {
                sb.AppendFormat(" style='{0}'", OriginalChapter.BodyStyle);
            }

            sb.AppendLine(">");

            sb.AppendLine(this.processor.GetContentDivStart());
        }
        private void WriteHtmlBodyEnd(StringBuilder sb)
        {
            sb.AppendLine(this.processor.GetContentDivEnd());
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
        }

        public string ChapterHtmlStart { get; internal set; }
        //head 
        public string InlinedHeadContent { get; internal set; }

        //body
        public int TotalBodyBytes { get; private set; }
        public int TotalTextBytes { get; private set; }
        public int TotalImagePages { get; private set; }
        private List<ProcessedChapterChunk> chunks = new List<ProcessedChapterChunk>();

        internal void AddChunk(ProcessedChapterChunk chunk)
        {
            // Length 0 is rejected, so no stored chunk has zero length.
            if (chunk == null) throw new ArgumentNullException("chapter chunk");
            if (chunk.Length == 0) throw new ArgumentException("chunk length");
            // The totals are kept in step with the list. Chunks are only ever added, so the totals
            // only grow.
            TotalBodyBytes += chunk.Length;
            TotalTextBytes += chunk.TextLength;
            TotalImagePages += chunk.ImagePageCount;
            chunks.Add(chunk);
            // Every chunk's percent offset is recomputed on each add, because TotalTextBytes has
            // changed.
            this.UpdatePercentOffsets();
        }

        private void UpdatePercentOffsets()
        {
            int accum = 0;
            for (int i = 0; i < chunks.Count; i++)
            {
                ProcessedChapterChunk c = chunks[i];
                // Text lengths of 300 and 700 give offsets of 0 and 0.3.
                c.PercentOffsetInChapter = accum / (float)TotalTextBytes;
                accum += c.TextLength;
            }
        }
        public int TotalChunks
        {
            get { return this.chunks.Count; }
        }

        public ProcessedChapterChunk[] GetChunks()
        {
            // Returns a copy of the list, but the chunk objects are shared, so later changes to
            // their Html show through.
            return this.chunks.ToArray();
        }

        public ProcessedChapterChunk NextChunk
        {
            get
            {
                if (!this.HasNextChunk) return null;
                return this.chunks[this.currChunkIdx + 1];
            }
        }

        private int currChunkIdx = 0;

        public int CurrentChunkIndex
        {
            get { return this.currChunkIdx; }
        }

        public ProcessedChapterChunk CurrentChunk
        {
            // Throws when there are no chunks. currChunkIdx starts at 0 and is moved only by the
            // navigation methods.
            get { return this.chunks[this.currChunkIdx]; }
        }

        public int CurrentByteOffset
        {
            get { return this.CurrentChunk.OffsetInChapter; }
        }

        public int CurrentPageOffset
        {
            get { return this.CurrentChunk.PageOffsetInChapter; }
        }

        public int GetWordsTillEnd(int wordsTillCurrChunkEnd)
        {
            // wordDiff counts the words already passed: the part of the current chunk before the
            // given remainder plus all earlier chunks. With chunk counts of 100 and 200, current
            // index 1 and 50 words left, wordDiff is 150+100=250, and a WordCount of 300 gives 50.
            var wordDiff = CurrentChunk.WordCount - wordsTillCurrChunkEnd;
            for (int i = 0; i < this.currChunkIdx; i++)
            {
                wordDiff += chunks[i].WordCount;
            }

            return this.WordCount - wordDiff;
        }

        public bool HasNextChunk
        {
            get { return this.currChunkIdx < this.chunks.Count - 1; }
        }

        public bool MoveToNextChunk()
        {
            if (this.currChunkIdx == this.chunks.Count - 1) return false; //end of chapter reached
            ++this.currChunkIdx;
            return true;
        }

        public bool HasPreviousChunk
        {
            get { return this.currChunkIdx > 0; }
        }

        public bool MoveToPreviousChunk()
        {
            if (this.currChunkIdx == 0) return false; //beginning of chapter reached
            --this.currChunkIdx;
            return true;
        }

        public void MoveToPosition(int pos)
        {
            this.currChunkIdx = GetChunkIndexForPosition(pos);
        }

        public ProcessedChapterChunk GetChunkForPosition(int pos)
        {
            int idx = GetChunkIndexForPosition(pos);
            return this.chunks[idx];
        }

        /// <summary>
        /// Returns the chunk before the first one whose offset is greater than pos. For example,
        /// offsets 0, 1000, 2000 map pos 1500 to 1, pos 1000 to 1, and pos 0 to 0.
        /// </summary>
        public int GetChunkIndexForPosition(int pos)
        {
            int i = 0;
            for (; i < this.chunks.Count && this.chunks[i].OffsetInChapter <= pos; i++)
            {
            }
            if (i > 0) --i;
            return i;
        }


        public bool IsInCurrentChunk(int pos)
        {
            // A chunk covers positions from its own offset up to, but excluding, the next chunk's
            // offset; the last chunk has no upper bound.
            if (pos < this.CurrentChunk.OffsetInChapter) return false;
            if (!this.HasNextChunk)
            {
                return true;
            }
            return pos < this.chunks[this.currChunkIdx + 1].OffsetInChapter;
        }

        public int ChunkCount
        {
            get { return this.chunks.Count; }
        }


        private List<string> allCssClassNames = new List<string>();
        public string UniqueCssClassName { get; internal set; }

        const string CSS_CLASS_NAME_ALLOWED_CHARS = "abcdefghijklmnoprqstuwxyzABCDEFGHIJKLMNOPRQSTUWXYZ_";

        /// <summary>
        /// DefaultClassName is returned with a leading dot, so every result is a class selector.
        /// </summary>
        const string DefaultClassName = "lg";

        public void EnsureCssClassNameUniqueness()
        {
            this.UniqueCssClassName = this.SelectUniqueName(allCssClassNames);
        }

        public void AddCssClassName(string name)
        {
            this.allCssClassNames.Add(name);
        }

        private string SelectUniqueName(List<string> cssClassNames)
        {
            // Returns ".lg" when no names are known, when fewer than 20 names include none equal
            // to "lg" ignoring case, or when "lg" is absent by exact comparison.
            if (allCssClassNames.Count == 0) { return '.' + DefaultClassName; }
            if (allCssClassNames.Count < 20)
            {
                if (!allCssClassNames.Any((string c) => DefaultClassName.Equals(c, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return '.' + DefaultClassName;
                }
            }
            // Callers pass allCssClassNames itself, so the count checks and the set see the same
            // names.
            var hs = new HashSet<string>(cssClassNames);
            if (!hs.Contains(DefaultClassName)) { return '.' + DefaultClassName; }
            var rnd = new Random();
            int len = CSS_CLASS_NAME_ALLOWED_CHARS.Length;
            // Random names are 2 plus floor(log base 51 of the name count) characters long, since
            // the allowed set holds 51 characters; 100 names give length 3. A draw equal to a
            // known name, compared case-sensitively, is discarded and drawn again.
            var maxLen = 2 + (int)Math.Log(cssClassNames.Count, CSS_CLASS_NAME_ALLOWED_CHARS.Length);
            var sb = new StringBuilder(maxLen);
            while (sb.Length == 0)
            {
                for (int i = 0; i < maxLen; i++)
                {
                    sb.Append(CSS_CLASS_NAME_ALLOWED_CHARS[rnd.Next(len)]);
                }
                if (hs.Contains(sb.ToString()))
                {
                    sb.Clear();
                }
            }
            return "." + sb;
        }
    }
}

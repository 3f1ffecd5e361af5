/*
 * Holds one chapter split into HTML chunks and serves each chunk as a full page document, wrapping
 * the chunk's body HTML in a head and body that the IChapterHtmlWrapper helps build. Chunks arrive
 * through AddChunk, which keeps running byte, text and image-page totals and recomputes every
 * chunk's percent offset. A current-chunk index then drives movement, position lookup and page
 * accounting. When the layout changes, ReprocessPosition or Reprocess rewrite the inline img and
 * table styles in chunk HTML to the wrapper's effective width and height. Page totals are
 * estimated from a bytes-per-page ratio learned as the caller reports real page counts for chunks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
namespace Ralmetra.Core.Epub.Reader.Container
{
    public class ProcessedChapter
    {
        /// <summary>
        /// Supplies the current config, the effective dimensions and the HTML fragments placed
        /// around each chunk.
        /// </summary>
        private IChapterHtmlWrapper processor;
        /// <summary>
        /// Used only to presize the StringBuilder in GetChunkHtml.
        /// </summary>
        private int inlinedPaginationStuffLen;

        /// <summary>
        /// Makes the two dimension writes happen together; the property getters themselves do not
        /// take this lock.
        /// </summary>
        private readonly object resizeLock = new object();

        /// <summary>
        /// Static and false here, so the XML declaration and doctype branch in WriteHtmlHead is
        /// skipped unless this is changed.
        /// </summary>
        private static bool ForceXmlDeclaration = false;

        /// <summary>
        /// Volatile so that other threads see the flag without locking; ReprocessPosition and
        /// InvalidateContent set it, and Reprocess clears it.
        /// </summary>
        private volatile bool invalidated;

        public Chapter OriginalChapter { get; private set; }

        public int ProcessedWidth { get; private set; }
        public int ProcessedHeight { get; private set; }
        public void UpdateProcessedDimensions(int w, int h)
        {
            lock (resizeLock)
            {
                ProcessedHeight = h;
                ProcessedWidth = w;
            }
        }
        /// <summary>
        /// Text bytes per rendered page; stays at 1000 until UpdatePageCount derives it from
        /// measured chunks.
        /// </summary>
        private float bytesPerPage = 1000;

        private List<ProcessedChapterChunk> chunks = new List<ProcessedChapterChunk>();
        /// <summary>
        /// Starts at 0; CurrentChunk and everything built on it throw while no chunk has been
        /// added.
        /// </summary>
        private int currChunkIdx;

        private List<string> allCssClassNames = new List<string>();

        /// <summary>
        /// Chunks are not passed in here; they are appended afterwards, in chapter order, through
        /// AddChunk.
        /// </summary>
        internal ProcessedChapter(IChapterHtmlWrapper processor, Chapter c, int len)
        {
            this.processor = processor;
            this.OriginalChapter = c;
            this.inlinedPaginationStuffLen = len;
        }

        public bool IsInvalidated
        {
            get
            {
                return invalidated;
            }
        }

        public void InvalidateContent()
        {
            invalidated = true;
        }

        #region Reprocess certain positions

        /// <summary>
        /// These match an opening table or img tag up to the first '&gt;' or backslash, and the
        /// attribute patterns then pull single-quoted values out of that matched tag text.
        /// </summary>
        private static readonly Regex tableRegex = new Regex("<table[^\\\\>]+");
        private static readonly Regex tableStyleRegex = new Regex("table-style-old='(?<STYLE>[^']+)'");

        private static readonly Regex imgRegex = new Regex("<img[^\\\\>]+");
        private static readonly Regex epubSrcRegex = new Regex("epub-src='(?<SRC>[^\\']+)'");

        private static readonly Regex styleRegex = new Regex("style='(?<STYLE>[^']+)'");

        /// <summary>
        /// Rewrites only the chunk containing pos, then marks the chapter invalidated so that a
        /// later Reprocess updates the rest; it needs at least one chunk, or the chunk lookup
        /// throws.
        /// </summary>
        public void ReprocessPosition(int pos)
        {
            if (!OriginalChapter.NeedsProcessingOnRotate)
            {
                return;
            }

            ProcessedChapterChunk chnk = GetChunkForPosition(pos);
            int w = processor.GetEffectiveWidth(processor.CurrentConfig);
            int h = processor.GetEffectiveHeight(processor.CurrentConfig);
            // The margin is doubled to cover top and bottom, and that total is taken from the
            // height available to images.
            int topBottomMargins = processor.CurrentConfig.TopBottomMargin * 2;

            ResizeAllImages(chnk, w, h, topBottomMargins);
            ResizeTables(chnk, w);

            if (chunks.Count > 0)
            {
                InvalidateContent();
            }
        }

        public int WordCount { get; internal set; }
        public bool UsesSoftHyphenation { get; internal set; }

        /// <summary>
        /// For chapters that need no rotate processing, this only clears the invalidated flag;
        /// otherwise it resizes images and tables in the affected chunks and records the dimensions
        /// it used.
        /// </summary>
        public void Reprocess()
        {
            if (!OriginalChapter.NeedsProcessingOnRotate)
            {
                invalidated = false;
                return;
            }

            // Each chunk is resized once however many images it holds, because ResizeAllImages
            // rewrites every img tag in the chunk; three images in chunk 2 still give one pass
            // over chunk 2.
            List<int> resizedChunks = new List<int>();
            HtmlWrapperConfig cfg = processor.CurrentConfig;
            int w = processor.GetEffectiveWidth(cfg);
            int h = processor.GetEffectiveHeight(cfg);
            int topBottomMargins = cfg.TopBottomMargin * 2;

            foreach (ImageData id in OriginalChapter.images)
            {
                int chnkIdx = GetChunkIndexForPosition(id.InputPosition);
                if (!resizedChunks.Contains(chnkIdx))
                {
                    resizedChunks.Add(chnkIdx);
                    ResizeAllImages(chunks[chnkIdx], w, h, topBottomMargins);
                }
            }

            // Chunks that report TableCount 0 are skipped, so their HTML is not rescanned.
            foreach (ProcessedChapterChunk pc in chunks)
            {
                if (pc.TableCount > 0)
                {
                    ResizeTables(pc, w);
                }
            }
            invalidated = false;

            UpdateProcessedDimensions(w, h);
        }

        /// <summary>
        /// Rebuilds the chunk HTML by copying the text between table matches unchanged and swapping
        /// in a new style attribute for each matched tag.
        /// </summary>
        private void ResizeTables(ProcessedChapterChunk chunk, int w)
        {
            Match m = tableRegex.Match(chunk.Html);
            if (!m.Success)
            {
                return;
            }

            int lastMatchPos = 0;
            StringBuilder newHtml = new StringBuilder(chunk.Html.Length + 10);
            do
            {
                newHtml.Append(chunk.Html.Substring(lastMatchPos, m.Index - lastMatchPos));

                // The original style is read from table-style-old, where the literal "empty" means
                // there was none; for "border:1px" the result is "border:1px;width:100%
                // !important; table-layout:fixed !important".
                string oldStyle = tableStyleRegex.Match(m.Value).Groups["STYLE"].Value;
                string newStyle = string.Format("width:100% !important; table-layout:fixed !important", w);
                if (oldStyle != "empty")
                {
                    if (!oldStyle.EndsWith(";"))
                    {
                        oldStyle += ";";
                    }
                    newStyle = oldStyle + newStyle;
                }
                // If the tag has no style='...' attribute, Replace finds nothing and the tag is
                // copied as it was.
                string newItem = styleRegex.Replace(m.Value, string.Format("style='{0}'", newStyle));
                newHtml.Append(newItem);

                // A failed NextMatch has Length 0, which ends the loop once the last tag has been
                // handled.
                lastMatchPos = m.Index + m.Length;
                m = m.NextMatch();
            } while (m != null && m.Length > 0);
            // Copies whatever follows the last match, so the rebuilt HTML keeps the full chunk.
            newHtml.Append(chunk.Html.Substring(lastMatchPos, chunk.Html.Length - lastMatchPos));
            chunk.Html = newHtml.ToString();
        }

        /// <summary>
        /// Same rebuild pattern as ResizeTables, but each img tag gets an explicit pixel width and
        /// height.
        /// </summary>
        private void ResizeAllImages(ProcessedChapterChunk chunk, int w, int h, int topMargins)
        {
            Match m = imgRegex.Match(chunk.Html);
            if (!m.Success)
            {
                return;
            }

            int lastMatchPos = 0;
            StringBuilder newHtml = new StringBuilder(chunk.Html.Length + 10);
            do
            {
                newHtml.Append(chunk.Html.Substring(lastMatchPos, m.Index - lastMatchPos));
                string imgEpubSrc = epubSrcRegex.Match(m.Value).Groups["SRC"].Value;
                // When the tag itself has no epub-src, the first epub-src anywhere in the chunk
                // HTML is used instead.
                if (string.IsNullOrEmpty(imgEpubSrc))
                {
                    imgEpubSrc = epubSrcRegex.Match(chunk.Html).Groups["SRC"].Value;
                }

                ImageData ci = OriginalChapter.GetImage(imgEpubSrc);
                ImageSize sz = null;
                // An unknown image takes the whole usable area: with w 600, h 1000 and margins 40
                // it becomes 600x960.
                if (ci == null)
                {
                    sz = new ImageSize
                    {
                        Height = h - topMargins,
                        Width = w
                    };
                }
                else
                {
                    sz = ci.FitToScreen(w, h - topMargins);
                }
                string newStyle = string.Format("style='width:{0}px; height:{1}px'", sz.Width, sz.Height);

                // The match stops before '>', so a style appended to a tag with no style attribute
                // still ends up inside the tag.
                string newImg = styleRegex.IsMatch(m.Value) ? styleRegex.Replace(m.Value, newStyle) : m.Value + " " + newStyle;
                newHtml.Append(newImg);

                lastMatchPos = m.Index + m.Length;
                m = m.NextMatch();
            } while (m != null && m.Length > 0);
            newHtml.Append(chunk.Html.Substring(lastMatchPos, chunk.Html.Length - lastMatchPos));
            chunk.Html = newHtml.ToString();
        }

        #endregion

        #region Chapter dump

        /// <summary>
        /// Needs at least one chunk, since CurrentChunk indexes the list directly.
        /// </summary>
        public string GetCurrentChunkHtml()
        {
            return GetChunkHtml(CurrentChunk);
        }

        /// <summary>
        /// Writes the optional XML prolog, ChapterHtmlStart and the head, then the body with the
        /// chapter's class and style, the content div, the chunk HTML and the closing tags; the
        /// capacity is only an estimate.
        /// </summary>
        public string GetChunkHtml(ProcessedChapterChunk chunk)
        {
            StringBuilder sb = new StringBuilder(inlinedPaginationStuffLen + (InlinedHeadContent != null ? InlinedHeadContent.Length * 2 : 0) + chunk.Length);

            WriteHtmlHead(sb);
            WriteHtmlBodyStart(sb);
            sb.AppendLine(chunk.Html);
            WriteHtmlBodyEnd(sb);

            return sb.ToString();
        }

        public int TotalPages { get; private set; }

        /// <summary>
        /// The caller reports the real page count of the current chunk after rendering it; a repeat
        /// of a known count returns at once.
        /// </summary>
        public void UpdatePageCount(int currChunkPages)
        {
            if (CurrentChunk.PageCountIsKnown && CurrentChunk.ActualPageCount == currChunkPages)
            {
                return;
            }

            // The current chunk's image pages are taken out so that the ratio reflects text only;
            // with 5 pages, 1 image page and 8000 text bytes the ratio becomes 2000 bytes per
            // page.
            float pgCount = (currChunkPages - CurrentChunk.ImagePageCount);
            float txtLen = CurrentChunk.TextLength;
            CurrentChunk.PageCountIsKnown = true;
            CurrentChunk.ActualPageCount = currChunkPages;
            for (int i = 0; i < chunks.Count; i++)
            {
                if (i != currChunkIdx && chunks[i].PageCountIsKnown)
                {
                    pgCount += chunks[i].ActualPageCount;
                    txtLen += chunks[i].TextLength;
                }
            }

            bytesPerPage = txtLen / pgCount;
            // While some chunks are still unmeasured, the total is the image pages plus the
            // estimated text pages; with 20000 text bytes and 3 image pages at 2000 bytes per page
            // this gives 13.
            if (txtLen < TotalTextBytes)
            { // not all chunks are processed
                TotalPages = (int)Math.Max(1, TotalImagePages + Math.Round(TotalTextBytes / bytesPerPage));
            }
            else
            {
                TotalPages = (int)Math.Max(1, pgCount);
            }
            UpdatePageOffsets();
        }

        /// <summary>
        /// Chains offsets from chunk 0, whose own offset is left as it is; measured chunks add
        /// their actual page count and the others add their image pages plus estimated text pages.
        /// </summary>
        private void UpdatePageOffsets()
        {
            for (int i = 1; i < chunks.Count; i++)
            {
                ProcessedChapterChunk cur = chunks[i];
                ProcessedChapterChunk prev = chunks[i - 1];

                if (prev.PageCountIsKnown)
                {
                    cur.PageOffsetInChapter = prev.PageOffsetInChapter + prev.ActualPageCount;
                }
                else
                {
                    cur.PageOffsetInChapter = prev.PageOffsetInChapter + prev.ImagePageCount + (int)Math.Round(prev.TextLength / bytesPerPage);
                }
            }
        }

        /// <summary>
        /// Only marks the counts as unknown; bytesPerPage and TotalPages keep their values until
        /// the next UpdatePageCount.
        /// </summary>
        public void ResetPageCount()
        {
            foreach (ProcessedChapterChunk pc in chunks)
            {
                pc.PageCountIsKnown = false;
            }
        }

        private void WriteHead(StringBuilder sb)
        {
            sb.AppendLine("<head>");

            if (!string.IsNullOrEmpty(InlinedHeadContent))
            {
                processor.InlineHead(sb, InlinedHeadContent);
            }
            // The class name is chosen on the first head written, unless it was already set.
            if (string.IsNullOrEmpty(UniqueCssClassName))
            {
                UniqueCssClassName = SelectUniqueName(allCssClassNames);
            }
            processor.InlinePaginationHeader(sb, UniqueCssClassName);
            sb.AppendLine("</head>");
        }

        private void WriteHtmlHead(StringBuilder sb)
        {
            if (ForceXmlDeclaration)
            {
                // These checks stop a declaration or doctype already present in ChapterHtmlStart
                // from being written twice.
                bool startsWithXml = !string.IsNullOrEmpty(ChapterHtmlStart) && ChapterHtmlStart.StartsWith("<?xml");
                bool containsDoctype = !string.IsNullOrEmpty(ChapterHtmlStart) && ChapterHtmlStart.Contains("<!DOCTYPE");
                if (!startsWithXml)
                {
                    sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                }
                if (!containsDoctype)
                {
                    sb.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\" \"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\">\"");
                }
            }
            sb.AppendLine(ChapterHtmlStart);
            WriteHead(sb);
        }

        private void WriteHtmlBodyStart(StringBuilder sb)
        {
            sb.Append("<body");
            // BodyClass and BodyStyle are inserted inside single quotes without any escaping.
            if (!string.IsNullOrEmpty(OriginalChapter.BodyClass))
            {
                sb.AppendFormat(" class='{0}'", OriginalChapter.BodyClass);
            }
            if (!string.IsNullOrEmpty(OriginalChapter.BodyStyle))
            {
                sb.AppendFormat(" style='{0}'", OriginalChapter.BodyStyle);
            }
            sb.AppendLine(">");
            sb.AppendLine(processor.GetContentDivStart());
        }

        private void WriteHtmlBodyEnd(StringBuilder sb)
        {
            sb.AppendLine(processor.GetContentDivEnd());  //as processor.GetContentDivStart()
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");
        }

        #endregion

        public string ChapterHtmlStart { get; internal set; }

        public string InlinedHeadContent { get; internal set; }

        public int TotalBodyBytes { get; private set; }
        public int TotalTextBytes { get; private set; }
        public int TotalImagePages { get; private set; }

        /// <summary>
        /// Rejects null and zero-length chunks, adds to the totals, then recomputes every percent
        /// offset because TotalTextBytes has changed.
        /// </summary>
        internal void AddChunk(ProcessedChapterChunk chunk)
        {
            if (chunk == null)
            {
                throw new ArgumentNullException("chapter chunk");
            }
            if (chunk.Length == 0)
            {
                throw new ArgumentException("chunk length");
            }
            TotalBodyBytes += chunk.Length;
            TotalTextBytes += chunk.TextLength;
            TotalImagePages += chunk.ImagePageCount;
            chunks.Add(chunk);
            UpdatePercentOffsets();
        }

        private void UpdatePercentOffsets()
        {
            int offset = 0;
            for (int i = 0; i < chunks.Count; i++)
            {
                ProcessedChapterChunk cur = chunks[i];
                // With text lengths 300 and 700 the offsets become 0 and 0.3.
                cur.PercentOffsetInChapter = ((float)offset / (float)TotalTextBytes);
                offset += cur.TextLength;
            }
        }

        /// <summary>
        /// Returns a new array, but the chunk objects in it are the same ones this class rewrites.
        /// </summary>
        public ProcessedChapterChunk[] GetChunks()
        {
            return chunks.ToArray();
        }

        /* chunk iteration support */
        public ProcessedChapterChunk CurrentChunk
        {
            get
            {
                return chunks[currChunkIdx];
            }
        }
        public int CurrentByteOffset
        {
            get
            {
                return CurrentChunk.OffsetInChapter;
            }
        }
        public int CurrentPageOffset
        {
            get
            {
                return CurrentChunk.PageOffsetInChapter;
            }
        }
        /// <summary>
        /// wtce counts the words already passed: the part of the current chunk read so far plus all
        /// earlier chunks. With WordCount 1000, chunks of 400 and 600 words, index 1 and 200 words
        /// left, wtce is 800 and the result is 200.
        /// </summary>
        public int GetWordsTillEnd(int wordsTillCurrChunkEnd)
        {
            int wtce = CurrentChunk.WordCount - wordsTillCurrChunkEnd;
            for (int i = 0; i < currChunkIdx; i++)
            {
                wtce += chunks[i].WordCount;
            }
            return WordCount - wtce;
        }
        /* end of chunk iteration support */



        /* public methods for chunk manipulation */

        #region Movement

        public bool HasNextChunk
        {
            get
            {
                return currChunkIdx < chunks.Count - 1;
            }
        }

        /// <summary>
        /// Moves to next chunk.
        /// </summary>
        /// <returns>should we continue iteration.</returns>
        public bool MoveToNextChunk()
        {
            // Returns false on the last chunk without moving, so a caller's loop stops there.
            if (currChunkIdx == chunks.Count - 1)
            {
                return false;
            }
            currChunkIdx++;
            return true;
        }

        public bool HasPreviousChunk
        {
            get
            {
                return currChunkIdx > 0;
            }
        }


        /// <summary>
        /// Moves to previous chunk.
        /// </summary>
        /// <returns>should we continue iteration.</returns>
        public bool MoveToPreviousChunk()
        {
            // Returns false at the first chunk and leaves the index where it is.
            if (currChunkIdx == 0)
            {
                return false;
            }
            currChunkIdx--;
            return true;
        }

        public void MoveToPosition(int pos)
        {
            currChunkIdx = GetChunkIndexForPosition(pos);
        }

        public ProcessedChapterChunk GetChunkForPosition(int pos)
        {
            int chnkIdx = GetChunkIndexForPosition(pos);
            return chunks[chnkIdx];
        }

        /// <summary>
        /// Scans for the first chunk whose OffsetInChapter is not below pos, then steps back one.
        /// With offsets 0, 1000 and 2500, pos 1001 gives 1, pos 1000 gives 0, pos 5000 gives 2, and
        /// an empty list gives 0.
        /// </summary>
        public int GetChunkIndexForPosition(int pos)
        {
            int i = 0;
            for (; (i < chunks.Count) && (chunks[i].OffsetInChapter < pos); i++)
            {
            }

            if (i > 0)
            {
                i--;
            }
            return i;
        }
        #endregion

        public int ChunkCount { get { return chunks.Count; } }
        /* end of public methods for chunk manipulation */

        public string UniqueCssClassName { get; internal set; }

        /// <summary>
        /// Recomputes the name even if one is already set, so names registered after the first head
        /// was written are taken into account.
        /// </summary>
        public void EnsureCssClassNameUniqueness()
        {
            UniqueCssClassName = SelectUniqueName(allCssClassNames);
        }

        public void AddCssClassName(string name)
        {
            allCssClassNames.Add(name);
        }

        /// <summary>
        /// With no registered names the result is ".lg". Otherwise the name is built one character
        /// at a time from the alphabet string, using a character not marked as used at that
        /// position by the registered names. If every character is taken, 'a' is appended and the
        /// target length grows by one, starting from two characters after the dot.
        /// </summary>
        private string SelectUniqueName(List<string> cssClassNames)
        {
            if (allCssClassNames.Count == 0)
            {
                return ".lg";
            }
            StringBuilder sb = new StringBuilder(".");
            int offset = 2;
            bool[] used = new bool["abcdefghijklmnoprqstuwxyzABCDEFGHIJKLMNOPRQSTUWXYZ_".Length];
            while ((sb.Length - 1) < offset)
            {
                used.Initialize();
                foreach (string nm in cssClassNames)
                {
                    if (nm.Length > sb.Length - 1)
                    {
                        int idx = "abcdefghijklmnoprqstuwxyzABCDEFGHIJKLMNOPRQSTUWXYZ_".IndexOf(nm[sb.Length - 1]);
                        if (idx != -1)
                        {
                            used[idx] = true;
                        }
                    }
                }
                bool incr = false;
                for (int i = 0; i < used.Length; i++)
                {
                    if (!used[i])
                    {
                        sb.Append("abcdefghijklmnoprqstuwxyzABCDEFGHIJKLMNOPRQSTUWXYZ_"[i]);
                        incr = true;
                        break;
                    }
                }
                if (!incr)
                {
                    sb.Append("abcdefghijklmnoprqstuwxyzABCDEFGHIJKLMNOPRQSTUWXYZ_"[0]);
                    offset++;
                }
            }
            return sb.ToString();
        }
    }
}

/*
 * Finds successive occurrences of a phrase in the body text of one chapter at a time, parsing the
 * chapter's raw HTML chunk by chunk. FindNextMatch returns one match per call. It finds all
 * matches inside a text chunk together, returns the first, and queues the rest to hand out on
 * later calls before parsing any further. A null result means no more matches here, and the caller
 * then points the worker at another chapter with MoveToPosition. The parser and the loaded content
 * persist between calls, so parsing resumes where it stopped.
 */
using Ralmetra.Core.Epub.Extensions;
using Ralmetra.Core.Epub.Reader.Container;
using Majestic12;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralmetra.Core.Epub.Reader.Search
{
    /// <summary>
    /// 在章节内容中查找文本。
    /// </summary>
    public class SearchWorker
    {
        /// <summary>
        /// 上下文的最大字符数。
        /// </summary>
        private const int MAX_SURRONDING_CHARS = 100;

        /// <summary>
        /// HTMl实体正则
        /// </summary>
        private static readonly Regex HtmlEntityRegex = new Regex("&#?[&#<>]+;");

        private IChapter start;
        private HTMLparser parser;
        /// <summary>
        /// A byte offset in the chapter. Text chunks that start before it are skipped, until the
        /// first chunk at or after it is searched.
        /// </summary>
        private int position;
        private List<FoundMatch> prevTagMatches = new List<FoundMatch>(8);
        /// <summary>
        /// Set only by the constructor and cleared at the first chunk that passes the position
        /// test. Chapters moved to later are therefore searched from their beginning.
        /// </summary>
        private bool ignoreBeforePos;
        /// <summary>
        /// Null means that the next call must load the chapter and restart the parser.
        /// </summary>
        private string currChapterContent;
        /// <summary>
        /// Text outside the body element is never searched.
        /// </summary>
        private bool inBody;

        /// <summary>
        /// 构造函数的参数。
        /// </summary>
        /// <param name="chapter"></param>
        /// <param name="pos"></param>
        public SearchWorker(IChapter chapter, int pos)
        {
            ignoreBeforePos = true;
            MoveToPosition(chapter, pos);
        }

        /// <summary>
        /// 移动到指定章节和位置。
        /// </summary>
        /// <param name="c"></param>
        /// <param name="pos"></param>
        public void MoveToPosition(IChapter c, int pos)
        {
            start = c;
            position = pos;
            // Clearing the content makes the next FindNextMatch reload the chapter and parse it
            // from the start.
            currChapterContent = null;
        }

        /// <summary>
        /// 返回先前匹配的项。
        /// </summary>
        /// <returns></returns>
        public FoundMatch[] GetPrevTagMatches()
        {
            return prevTagMatches.ToArray();
        }

        /// <summary>
        /// 查找下一个匹配项。
        /// </summary>
        /// <param name="phrase"></param>
        /// <returns></returns>
        public FoundMatch FindNextMatch(string phrase)
        {
            HTMLparser p = parser ?? (parser = new HTMLParserFactory().Create());
            // Queued matches from the last chunk are returned before any parsing.
            if (prevTagMatches.Count > 0)
            {
                FoundMatch result = prevTagMatches[0];
                prevTagMatches.RemoveAt(0);
                return result;
            }

            if (currChapterContent == null)
            {
                currChapterContent = start.GetRawContent();
                p.Init(currChapterContent);
                inBody = false;
            }

            HTMLchunk chunk = null;
            bool processChunks = true;

            // Parsing stops at the closing body tag, or else when the parser has no more chunks.
            while (processChunks && (chunk = p.ParseNext()) != null)
            {
                switch (chunk.oType)
                {
                    case HTMLchunkType.OpenTag:
                        if (chunk.sTag == "body")
                            inBody = true;
                        break;
                    case HTMLchunkType.CloseTag:
                        if (chunk.sTag == "body")
                            processChunks = false;
                        break;
                    case HTMLchunkType.Text:
                        if (inBody && (!ignoreBeforePos || chunk.iChunkOffset >= position))
                        {
                            ignoreBeforePos = false;
                            // Matching runs on the decoded, trimmed text and is case-insensitive
                            // in the current culture.
                            string chunkText = UrlUtils.DecodeHtml(chunk.oHTML.Trim());
                            if (!string.IsNullOrEmpty(chunkText))
                            {
                                int foundSearchedPhraseSize = phrase.Length;
                                int foundInText = chunkText.IndexOf(phrase, StringComparison.CurrentCultureIgnoreCase);
                                if (foundInText == -1)
                                {
                                    // Text with soft hyphens is searched again ignoring them.
                                    // foundSearchedPhraseSize then receives the number of text
                                    // characters the match spans.
                                    if (chunkText.ContainsShy())
                                        foundInText = chunkText.FindOmittingShy(phrase, out foundSearchedPhraseSize);

                                    // With no match, the break leaves only the switch, and parsing
                                    // continues with the next chunk.
                                    if (foundInText == -1)
                                        break;
                                }

                                FoundMatch firstMatch = null;
                                while (foundInText != -1)
                                {
                                    // Context before the match is up to 100 characters, cut to
                                    // start at the first space so that a partial word is dropped,
                                    // then prefixed with an ellipsis. For a match at index 30, all
                                    // 30 preceding characters are taken.
                                    int ctSize = Math.Min(foundInText, MAX_SURRONDING_CHARS);
                                    string ctBefore = chunkText.Substring(foundInText - ctSize, ctSize).RemoveShy();
                                    if (!string.IsNullOrEmpty(ctBefore))
                                    {
                                        int beginIndex = ctBefore.IndexOf(' ');
                                        if (beginIndex != -1 && beginIndex != ctBefore.Length - 1)
                                            ctBefore = ctBefore.Substring(beginIndex);
                                        ctBefore = "..." + ctBefore;
                                    }

                                    string ctAfter = String.Empty;
                                    if (foundInText + phrase.Length < chunkText.Length)
                                    {
                                        // Context after the match is up to 100 characters
                                        // following the matched span, cut at the last space and
                                        // followed by an ellipsis.
                                        int afterSize = Math.Min(chunkText.Length - foundInText - foundSearchedPhraseSize,
                                            MAX_SURRONDING_CHARS);
                                        ctAfter = chunkText.Substring(foundInText + foundSearchedPhraseSize, afterSize).RemoveShy();
                                        if (!String.IsNullOrEmpty(ctAfter))
                                        {
                                            int endIndex = ctAfter.LastIndexOf(' ');
                                            if (endIndex != -1 && endIndex != ctAfter.Length - 1)
                                                ctAfter = ctAfter.Substring(0, endIndex);
                                            ctAfter += " ...";
                                        }
                                    }

                                    //find exact place (offset) in chunk html. We must differentiate between plain offset and offset added
                                    //because html tags can cause offset in plain text not correspond to that one in html text.
                                    int offsetInHtml = GetOffsetInOriginalHtml(chunk.oHTML.Trim(), chunkText, phrase, foundInText);

                                    // The stored offset is the chunk's own offset plus the byte
                                    // length of the html before the match.
                                    FoundMatch nm = new FoundMatch
                                    {
                                        FoundPhrase = chunkText.Substring(foundInText, foundSearchedPhraseSize).RemoveShy(),
                                        FoundIn = start,
                                        Offset = chunk.iChunkOffset + offsetInHtml,
                                        TextAfter = ctAfter,
                                        TextBefore = ctBefore
                                    };
                                    // Only the chunk's first match is returned now. The others
                                    // wait in prevTagMatches.
                                    if (firstMatch == null)
                                        firstMatch = nm;
                                    else
                                        prevTagMatches.Add(nm);
                                    // Later searches in the same chunk use only the plain
                                    // case-insensitive search.
                                    foundInText = chunkText.IndexOf(phrase, foundInText + foundSearchedPhraseSize, StringComparison.CurrentCultureIgnoreCase);
                                }

                                return firstMatch;
                            }
                        }
                        break;
                }
            }

            // At the end of the body, the parser and content are reset and queued matches are
            // dropped, so the worker is ready for another chapter.
            if (processChunks == false)
            {
                //file end
                p.Reset();
                currChapterContent = null;
                prevTagMatches.Clear();
            }
            return null;
        }

        /// <summary>
        /// Counts the UTF-8 bytes of the first foundInTextIdx characters of html, using only html
        /// and the index. For html 'café au lait' and index 5 the result is 6, because é takes two
        /// bytes.
        /// </summary>
        private int GetOffsetInOriginalHtml(string html, string text, string phrase, int foundInTextIdx)
        {
            //转换为BYTE的大小
            return Encoding.UTF8.GetByteCount(html.Substring(0, foundInTextIdx));
        }
    }
}

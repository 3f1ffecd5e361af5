/*
 * Walks one chapter's raw HTML with a reused HTMLparser, one text chunk at a time, inside body
 * only. It returns matches of a phrase one per call. A caller sets the chapter and offset with
 * MoveToPosition, then calls FindNextMatch repeatedly; a null result means this chapter's body has
 * no further match and the worker must be moved to another chapter. When one chunk holds several
 * hits, the first is returned and the rest are queued in prevTagMatches, which later calls hand
 * out before parsing resumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Majestic12;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralmetra.Core.Epub.Reader.Search
{
    public class SearchWorker
    {
        /// <summary>
        /// Caps the characters of context taken on each side of a hit before it is cut at a space.
        /// </summary>
        private const int MaxTextInContextLenth = 100;

        Container.Chapter start;
        int position;
        /// <summary>
        /// Set only by the constructor, not by MoveToPosition. Text chunks starting before position
        /// are skipped until the first chunk at or after it is searched; from then on nothing is
        /// skipped.
        /// </summary>
        bool ignoreBeforePos;
        /// <summary>
        /// Null means the next FindNextMatch must load start's content and re-initialise the
        /// parser.
        /// </summary>
        string currChapterContent;
        HTMLparser ownParser;

        /// <summary>
        /// Extra hits from the last searched chunk, waiting to be returned by later calls.
        /// </summary>
        List<FoundMatch> prevTagMatches = new List<FoundMatch>(8);

        bool inBody = false;

        public SearchWorker(Container.Chapter chapter, int pos) {
            ignoreBeforePos = true;
            MoveToPosition(chapter, pos);
        }

        public void MoveToPosition(Container.Chapter c, int pos)
        {
            this.start = c;
            this.position = pos;
            // Only forces a reload. Queued prevTagMatches are kept, so they are still returned
            // first.
            this.currChapterContent = null;
        }

        /// <summary>
        /// Gets matches that were found in previous tag the last call to <see cref="FindNextMatch">FindNextMatch</see> caused search end-of-chunk.
        /// <para>More matches are found when phrase.length > chunkRead of chunkBefore + chunkRead + chunkRead of chunkAfter.</para>
        /// <para>Should be called as soon as possible so that the matches can be added to list, becouse it may cause more matches to be found.</para>
        /// </summary>
        public FoundMatch[] GetPrevTagMatches()
        {
            // Returns a copy and leaves the queue as it is.
            return prevTagMatches.ToArray();
        }

        /// <summary>
        /// Finds text in current chapter starting from stored offset.
        /// <para>If nothing is found, subsequent chapters in TOC are searched. (The chapters are really file spines)</para>
        /// </summary>
        /// <param name="phrase">text to search for</param>
        /// <returns>FoundMatch object, or null</returns>
        public FoundMatch FindNextMatch(string phrase)
        {
            // The parser is created once per worker and reused across chapters.
            HTMLparser mojParser = ownParser ?? (ownParser = CreateParser());

            #region match from prev dataset
            if (prevTagMatches.Count > 0)
            {
                var ff = prevTagMatches[0];
                prevTagMatches.RemoveAt(0);
                return ff;
            }
            #endregion

            // Fresh chapter: the parser restarts and the body flag is reset, because a previous
            // chapter may have ended inside body.
            if (currChapterContent == null)
            {
                currChapterContent = start.GetRawContent();
                mojParser.Init(currChapterContent);
                inBody = false;
            }

            HTMLchunk chunk = null;
            // Stays true until the closing body tag; while it is true, parsing continues.
            bool workIsDone = true;

            while (workIsDone && (chunk = mojParser.ParseNext()) != null)
            {
                switch (chunk.oType)
                {
                    case HTMLchunkType.OpenTag:
                        // Tag names are compared exactly with lowercase "body".
                        if (chunk.sTag == "body")
                        {
                            inBody = true;
                        }
                        break;
                    case HTMLchunkType.CloseTag:
                        if (chunk.sTag == "body")
                        {
                            workIsDone = false;
                        }
                        break;
                    case HTMLchunkType.Text:
                        if (inBody)
                        {
                            if (!ignoreBeforePos || chunk.iChunkOffset >= position)
                            {
                                #region should search 
                                ignoreBeforePos = false;

                                // The chunk's raw HTML is trimmed and then decoded. Indexes into
                                // txt are mapped back to raw bytes by GetOffsetInOriginalHtml.
                                string txt = UrlUtils.DecodeHtml(chunk.oHTML.Trim());
                                if (!string.IsNullOrEmpty(txt))
                                {
                                    int hitLen = phrase.Length;
                                    int firstHit = txt.IndexOf(phrase, StringComparison.CurrentCultureIgnoreCase);

                                    if (firstHit == -1)
                                    {
                                        // Fallback for soft hyphens. For txt "ab\xADc" and phrase
                                        // "abc", FindOmittingShy returns 0 with hitLen 4, so the
                                        // hit spans the hyphen.
                                        if (txt.ContainsShy())
                                            firstHit = txt.FindOmittingShy(phrase, out hitLen);

                                        // Leaves the switch only, so parsing goes on with the next
                                        // chunk.
                                        if (firstHit == -1)
                                            break;
                                    }

                                    FoundMatch ret = null;

                                    while (firstHit != -1)
                                    {
                                        // For "abc def" before a hit, the first space is at 3,
                                        // which gives " def" and then "... def".
                                        int prevTextOffset = Math.Min(firstHit, MaxTextInContextLenth);
                                        string textBefore = txt.Substring(firstHit - prevTextOffset, prevTextOffset).RemoveShy();
                                        if (!string.IsNullOrEmpty(textBefore))
                                        {
                                            int lastSpace = textBefore.IndexOf(' ');
                                            if (lastSpace != -1 && lastSpace != textBefore.Length - 1)
                                                textBefore = textBefore.Substring(lastSpace);
                                            textBefore = "..." + textBefore;
                                        }
                                        string textAfter = string.Empty;
                                        // For "is here now", the last space is at 7, which gives
                                        // "is here" and then "is here ...".
                                        if (firstHit + phrase.Length < txt.Length)
                                        {
                                            int lenAfter = Math.Min(txt.Length - firstHit - hitLen, MaxTextInContextLenth);
                                            textAfter = txt.Substring(firstHit + hitLen, lenAfter).RemoveShy();
                                            if (!string.IsNullOrEmpty(textAfter))
                                            {
                                                int firstSpace = textAfter.LastIndexOf(' ');
                                                if (firstSpace != -1 && firstSpace != textAfter.Length - 1)
                                                    textAfter = textAfter.Substring(0, firstSpace);
                                                textAfter = textAfter + " ...";
                                            }
                                        }

                                        // The offset is computed on the raw HTML, mapping txt
                                        // positions back past leading whitespace and entities.
                                        int posInHtml = GetOffsetInOriginalHtml(chunk.oHTML, txt, phrase, firstHit);
                                        // FoundPhrase keeps the book's own casing, with soft
                                        // hyphens stripped. Offset is the chunk's parser offset
                                        // plus the UTF-8 byte position within the chunk.
                                        var match = new FoundMatch()
                                        {
                                            FoundPhrase = txt.Substring(firstHit, hitLen).RemoveShy(),
                                            FoundIn = start,
                                            Offset = chunk.iChunkOffset + posInHtml,
                                            TextAfter = textAfter,
                                            TextBefore = textBefore
                                        };
                                        // The first hit in the chunk is returned now, and later
                                        // hits are queued for the following calls.
                                        if (ret == null)
                                            ret = match;
                                        else
                                            prevTagMatches.Add(match);

                                        // The search resumes after the previous hit, using hitLen
                                        // so a soft-hyphen hit is skipped in full.
                                        firstHit = txt.IndexOf(phrase, firstHit + hitLen, StringComparison.CurrentCultureIgnoreCase);
                                    }
                                    // Non-null here, because the loop ran at least once.
                                    return ret;
                                }
                                #endregion
                            }
                        }
                        break;
                }
            }

            // The closing body tag was reached, so the chapter is done. Dropping content and the
            // queue makes the next call reload start.
            if (!workIsDone)
            {
                mojParser.Reset();
                currChapterContent = null;
                prevTagMatches.Clear();
            }

            return null;
        }

        /// <summary>
        /// Walks the raw HTML from after its leading whitespace, advancing one decoded character
        /// per plain char or per whole entity, until foundInTextIdx characters of text are covered.
        /// For html "  a&amp;amp;b" and index 2: rawIdx starts at 2, 'a' moves it to 3, "&amp;amp;"
        /// moves it to 8, and the result is the 8 bytes of "  a&amp;amp;".
        /// </summary>
        private int GetOffsetInOriginalHtml(string html, string text, string phrase, int foundInTextIdx)
        {
            int rawIdx = html.Length - html.TrimStart().Length;
            int textIdx = 0;
            while (textIdx < foundInTextIdx && rawIdx < html.Length)
            {
                // The entity regex is tried only at '&'. Its \G anchors the match at rawIdx.
                Match ent = html[rawIdx] == '&' ? HtmlEntityRegex.Match(html, rawIdx) : Match.Empty;
                if (ent.Success)
                {
                    textIdx += UrlUtils.DecodeHtml(ent.Value).Length;
                    rawIdx += ent.Length;
                }
                else
                {
                    textIdx++;
                    rawIdx++;
                }
            }
            // The raw prefix is measured in UTF-8 bytes, the same unit NextSearchStartPosition
            // adds.
            return Encoding.UTF8.GetByteCount(html.Substring(0, rawIdx));
        }

        private static HTMLparser CreateParser()
        {
            // Keeps raw HTML so chunk.oHTML can be mapped back to offsets. Comments and scripts
            // are dropped, so they are never searched.
            var p = new HTMLparser()
            {
                bAutoExtractBetweenTagsOnly = false,
                bAutoKeepComments = false,
                bAutoKeepScripts = false,
                bCompressWhiteSpaceBeforeTag = true,
                bKeepRawHTML = true,
                bDecodeEntities = true,
                bDecodeMiniEntities = true
            };
            p.SetChunkHashMode(false);
            p.SetEncoding(Encoding.UTF8);
            return p;
        }

        #region Matching stuff
        /// <summary>
        /// Matches a named or numeric entity ending in ';', only at the position passed to Match.
        /// </summary>
        private static readonly Regex HtmlEntityRegex = new Regex("\\G&#?[0-9A-Za-z]+;");
        #endregion
    }
}

/*
 * Splits a text chunk of HTML into units, each wrapped in markup carrying its byte offset in the
 * whole document. It returns how many units were written, plus the last soft-hyphenated one.
 * Spaces and common full-width punctuation act as separators. Every other character is wrapped as
 * soon as it is read, so it forms a unit on its own. Output goes into the caller's StringBuilder,
 * and the word builders and WordPosBuffer are reused across calls.
 */
using Ralmetra.Core.Epub.Extensions;
using Ralmetra.Core.Epub.Reader.Container;
using Majestic12;
using System;
using System.Text;
namespace Ralmetra.Core.Epub.Reader.Words
{
    public sealed class ChineseWordSplit : IWordSplitStrategy
    {
        /// <summary>
        /// Stripped from both ends before splitting. Whitespace at either end of the chunk is
        /// replaced by a single space outside the units.
        /// </summary>
        private static readonly char[] TrimChars = new char[] { ' ', '\t', '\n', '\r', '\u00A0' };
        /// <summary>
        /// Characters written between units rather than collected into one.
        /// </summary>
        private static readonly char[] WhiteSpaceChars = new char[] { ' ', '\u00A0', '。', '，', '；', '：', '“', '”', '（', '）', '？' };
        private static readonly char[] WordPosBuffer = new char[1];

        private readonly StringBuilder lastWordBuilder = new StringBuilder(32), shyWordBuilder = new StringBuilder(32);
        private string tagStart;
        private string tagEnd;

        public string TagWrapperBegin
        {
            get { return tagStart; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                tagStart = value;
            }
        }
        public string TagWrapperEnd
        {
            get { return tagEnd; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                tagEnd = value;
            }
        }

        public bool EncodeNonAscii { get; set; }
        public bool OmitShyEntities { get; set; }

        public ChineseWordSplit(string tagWrapperBegin, string tagWrapperEnd)
        {
            if (tagWrapperBegin == null)
                throw new ArgumentNullException("tagWrapperBegin");
            if (tagWrapperEnd == null)
                throw new ArgumentNullException("tagWrapperEnd");

            TagWrapperBegin = tagWrapperBegin;
            TagWrapperEnd = tagWrapperEnd;
        }

        TextSplitResult IWordSplitStrategy.SplitText(StringBuilder sb, HTMLchunk chunk, Encoding enc, ProcessedChapter chapter)
        {
            var textOffsetInWholeDoc = chunk.iChunkOffset;
            string text = chunk.oHTML;
            int wordsCount = 0;
            // Checked on the untrimmed text, before TrimChars are removed.
            bool endsWithWhiteSpace = (text.Length > 0 && char.IsWhiteSpace(text[text.Length - 1]));
            bool startWithSpace = (text.Length > 0 && char.IsWhiteSpace(text[0]));
            if (startWithSpace)
                sb.Append(' ');

            // Byte offset of the first kept character. A leading whitespace run counts as one byte
            // here, whatever its length.
            int curStart = textOffsetInWholeDoc + (startWithSpace ? 1 : 0);
            text = text.Trim(TrimChars);
            if (text.Length == 0)
                return TextSplitResult.Zero;
            // Once any chunk of the chapter contains a soft hyphen, the flag stays set for the
            // chapter.
            chapter.UsesSoftHyphenation = chapter.UsesSoftHyphenation || text.ContainsShy();
            int lastWordBegin = curStart;
            shyWordBuilder.Remove(0, shyWordBuilder.Length);
            lastWordBuilder.Remove(0, lastWordBuilder.Length);
            string lastShyWord = null;
            int lastShyIndex = -1;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                WordPosBuffer[0] = c;
                // curStart advances by each character's byte length in enc, so after each step it
                // points just past the current character.
                curStart += enc.GetByteCount(WordPosBuffer);
                // A non-separator that is not the last character goes into the builder.
                if ((Array.IndexOf(WhiteSpaceChars, c) == -1 && text.Length - 1 > i))
                    lastWordBuilder.Append(c);     //未全空格，并且不是最后一个字符。

                //如果是前导空格的话，不用理会。
                if (lastWordBuilder.Length == 0 && text.Length - 1 != i)
                {
                    sb.Append(c);
                    continue;
                }

                if (i == text.Length - 1)
                    lastWordBuilder.Append(c);      //最后一个字符。

                // The offset is written right after the begin text and followed by a quote and
                // '>'. For example, with chunk offset 100 and text 'ab', 'a' is wrapped with 100
                // and 'b' with 101.
                sb.Append(TagWrapperBegin);
                sb.Append(lastWordBegin);
                sb.Append('\'');
                sb.Append('>');
                bool isLast = (i == text.Length - 1);
                // Only the chunk's final unit is mirrored into shyWordBuilder, and only when the
                // chapter uses soft hyphens and they are being kept.
                bool isLastShy = isLast && chapter.UsesSoftHyphenation && !OmitShyEntities;

                //在此处需要对若干特殊的字符做处理。

                if (EncodeNonAscii)
                {
                    //替换输出字符串
                    for (int j = 0; j < lastWordBuilder.Length; j++)
                    {
                        char chData = lastWordBuilder[j];
                        // '<' and '>' become named entities. Other characters above 127 become
                        // decimal numeric references, and soft hyphens are dropped when
                        // OmitShyEntities is set.
                        if (chData == '<')
                        {
                            AppendSpecialEntity(sb, shyWordBuilder, "&lt;", isLastShy);
                        }
                        else if (chData == '>')
                        {
                            AppendSpecialEntity(sb, shyWordBuilder, "&gt;", isLastShy);
                        }
                        else if (Convert.ToInt32(chData) > 127)
                        {
                            //当碰到非ASCII字符时，使用HTML编码方式
                            if (chData == '\u00AD' && OmitShyEntities) continue;

                            AppendCharEncoded(sb, chData);

                            if (isLastShy)
                                AppendCharEncoded(shyWordBuilder, chData);
                        }
                        else
                        {
                            sb.Append(chData);
                            if (isLastShy)
                                shyWordBuilder.Append(chData);
                        }
                    }
                }
                else
                {
                    sb.Append(lastWordBuilder);
                    if (isLastShy)
                        shyWordBuilder.Append(lastWordBuilder);
                }
                if (!isLast)
                {
                    //只有在当前字符不是最后一个字符时才添加
                    //因为如果是最后一个字符的话，此必须添加<span>以前
                    if (EncodeNonAscii && c > 127)
                    {
                        // c is written after the unit's text, as a numeric reference when
                        // EncodeNonAscii is set and c is not ASCII.
                        AppendCharEncoded(sb, c);
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }

                wordsCount++;
                // The next unit starts right after the current character.
                lastWordBegin = curStart;

                if (isLast && chapter.UsesSoftHyphenation)
                {
                    string phraseSh = shyWordBuilder.ToString();
                    if (phraseSh.ContainsShy())
                    {
                        lastShyWord = phraseSh;
                        // The index in sb where the mirrored text of the final unit begins, since
                        // nothing has been appended after it yet.
                        lastShyIndex = sb.Length - phraseSh.Length;
                    }
                }

                sb.Append(TagWrapperEnd);

                lastWordBuilder.Remove(0, lastWordBuilder.Length);
                shyWordBuilder.Remove(0, shyWordBuilder.Length);
            }
            if (endsWithWhiteSpace)
                sb.Append(' ');
            // wordsCount equals the number of wrappers written.
            return new TextSplitResult(wordsCount, lastShyWord, lastShyIndex);
        }

        private void AppendSpecialEntity(StringBuilder sb, StringBuilder shyBuilder, string entity, bool appendInShyBuilder)
        {
            sb.Append(entity);
            if (appendInShyBuilder)
                shyBuilder.Append(entity);
        }

        private void AppendCharEncoded(StringBuilder sb, char ch)
        {
            sb.Append("&#");
            sb.Append(Convert.ToInt32(ch));
            sb.Append(';');
        }
    }
}

/*
 * Wraps each space-separated word of an HTML text chunk in TagWrapperBegin and TagWrapperEnd,
 * writing the word's byte offset in the whole document into the wrapper. It returns the word count
 * together with the last soft-hyphenated word. Words are collected character by character and
 * emitted when a space or no-break space follows them, or at the chunk's last character. The
 * separator that ends a word is written inside its wrapper, after the word. Optional encoding
 * turns '<', '>' and non-ASCII characters into entities.
 */
using Ralmetra.Core.Epub.Extensions;
using Ralmetra.Core.Epub.Reader.Container;
using Majestic12;
using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Words
{
    public sealed class DefaultWordSplit : IWordSplitStrategy
    {
        private static readonly char[] TrimChars = new char[] { ' ', '\t', '\n', '\r', '\u00A0' };
		/// <summary>
		/// Only a space and a no-break space end a word.
		/// </summary>
		private static readonly char[] WhiteSpaceChars = new char[] { ' ', '\u00A0'};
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

        public DefaultWordSplit(string tagWrapperBegin, string tagWrapperEnd)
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
            string text = chunk.oHTML;
            int textOffsetInWholeDoc = chunk.iChunkOffset;
			int wordsCount = 0;
			int len = text.Length;
            // Whitespace at either end is tested before trimming, and is restored as one space
            // outside the words.
            bool endsWithWhiteSpace = (len > 0 && char.IsWhiteSpace(text[len - 1]));
			bool startWithSpace = (len > 0 && char.IsWhiteSpace(text[0]));
            if (startWithSpace)
				sb.Append(' ');

			// Byte offset of the first kept character. A leading whitespace run counts as one byte
			// whatever its length.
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
                // A word character that is not the chunk's last character is only collected here.
                if ((Array.IndexOf(WhiteSpaceChars, c) == -1 && text.Length - 1 > i))
                    lastWordBuilder.Append(c);      //未全空格，并且不是最后一个字符。
                else
                {
                    // A separator with no pending word, as in a second consecutive space, is
                    // copied through unwrapped.
                    if (lastWordBuilder.Length == 0 && text.Length - 1 != i)
                        sb.Append(c);
                    else
                    {
                        // The last character, which after trimming is never a space, completes the
                        // final word.
                        if (i == text.Length - 1)
                            lastWordBuilder.Append(c);      //最后一个字符。

                        // Example: for 'ab cd' at chunk offset 100, 'ab' and its space are wrapped
                        // with offset 100, and 'cd' with 103, giving 2 words.
                        sb.Append(TagWrapperBegin);
                        sb.Append(lastWordBegin);
                        sb.Append('\'');
                        sb.Append('>');
                        bool isLast = (i == text.Length - 1);
                        // Only the chunk's final word is mirrored into shyWordBuilder, and only
                        // when the chapter uses soft hyphens and they are being kept.
                        bool isLastShy = isLast && chapter.UsesSoftHyphenation && !OmitShyEntities;

                        if (EncodeNonAscii)
                        {
                            //在此处需要对若干特殊的字符做处理。
                            for (int j = 0; j < lastWordBuilder.Length; j++)
                            {
                                char chData = lastWordBuilder[j];
                                // '<' and '>' become named entities. Other characters above 127
                                // become decimal numeric references, and soft hyphens are dropped
                                // when OmitShyEntities is set.
                                if (chData == '<')
                                    AppendSpecialEntity(sb, shyWordBuilder, "&lt;", isLastShy);
                                else if (chData == '>')
                                    AppendSpecialEntity(sb, shyWordBuilder, "&gt;", isLastShy);
                                else if (Convert.ToInt32(chData) > 127)
                                {
                                    //当碰到非ASCII字符时，使用HTML编码方式
                                    if (chData == '\u00AD' && OmitShyEntities)
                                        continue;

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
                                // Here c is a separator, so a non-ASCII one can only be the
                                // no-break space, written as &nbsp;.
                                sb.Append("&nbsp;");
                            }
                            else
                            {
                                sb.Append(c);
                            }
                        }

                        wordsCount++;
                        // The next word starts right after the separator just written.
                        lastWordBegin = curStart;

                        if (isLast && chapter.UsesSoftHyphenation)
                        {
                            string phraseSh = shyWordBuilder.ToString();
                            if (phraseSh.ContainsShy())
                            {
                                lastShyWord = phraseSh;
                                // The index in sb where the mirrored text of the final word
                                // begins, since nothing has been appended after it yet.
                                lastShyIndex = sb.Length - phraseSh.Length;
                            }
                        }

                        sb.Append(TagWrapperEnd);

                        lastWordBuilder.Remove(0, lastWordBuilder.Length);
                        shyWordBuilder.Remove(0, shyWordBuilder.Length);
                    }
                }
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

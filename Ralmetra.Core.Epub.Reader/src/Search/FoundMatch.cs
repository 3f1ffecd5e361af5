/*
 * Holds one search hit. It records the chapter, the byte offset of the hit in the chapter's raw
 * content, the matched text with context on each side, and a book percentage. Helpers continue the
 * search after the hit and split the phrase into words.
 */
using Ralmetra.Core.Epub.Reader.Container;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Search
{
    /// <summary>
    /// 复合请求的内容。
    /// </summary>
    public class FoundMatch
    {
        /// <summary>
        /// 内容块
        /// </summary>
        public IChapter FoundIn { get; set; }
        /// <summary>
        /// 找到匹配的偏移地点。
        /// </summary>
        public int Offset { get; set; }
        /// <summary>
        /// 偏移量的百分比。
        /// </summary>
        public int PercentInBook { get; set; }
        /// <summary>
        /// 请求的内容
        /// </summary>
        public string FoundPhrase { get; set; }
        /// <summary>
        /// 请求内容所的内容
        /// </summary>
        public string TextBefore { get; set; }
        public string TextAfter { get; set; }

        /// <summary>
        /// 下一个请求的修改量。
        /// </summary>
        /// <returns></returns>
        public int NextSearchStartPosition()
        {
            // Offset counts UTF-8 bytes, so the phrase is measured the same way. A 5-character
            // phrase containing one two-byte character, at offset 40, gives 46.
            return Offset + Encoding.UTF8.GetByteCount(FoundPhrase);
        }

        public override string ToString()
        {
            return TextBefore + "||" + FoundPhrase + "||" + TextAfter;
        }

        public int GetPhraseWordCount()
        {
            if (string.IsNullOrEmpty(FoundPhrase))
                return 0;
            // Splits on single spaces, so two adjacent spaces add an empty entry to the count.
            return FoundPhrase.Split(' ').Length;
        }

        public string GetFirstWord()
        {
            int idx = FoundPhrase.IndexOf(' ');
            if (idx == -1)
                return FoundPhrase;
            return FoundPhrase.Substring(0, idx);
        }
    }
}

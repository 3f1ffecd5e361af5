namespace Ralmetra.Core.Epub.Reader.Words
{
    /// <summary>
    /// Result of text chunk split.
    /// </summary>
    public struct TextSplitResult
    {
        /// <summary>
        /// Number of split words.
        /// </summary>
        public int WordsCount { get; private set; }
        /// <summary>
        /// Index of last soft-hyphenated word (one containing Shy character)
        /// </summary>
        public int LastShyWordIndex { get; private set; }
        /// <summary>
        /// Last soft-hyphenated word (one containing Shy character)
        /// </summary>
        public string LastShyWord { get; private set; }

        /// <summary>
        /// Default struct: the count is 0 and LastShyWordIndex is 0, not -1, so a null LastShyWord
        /// is the only reliable "no shy word" sign here.
        /// </summary>
        public static TextSplitResult Zero = new TextSplitResult();

        public TextSplitResult(int count)
            : this()
        {
            WordsCount = count;
            LastShyWord = null;
            // -1 marks that no soft-hyphenated word was seen.
            LastShyWordIndex = -1;
        }

        public TextSplitResult(int count, string lastShyWord, int lastShyIndex)
            : this()
        {
            WordsCount = count;
            LastShyWord = lastShyWord;
            LastShyWordIndex = lastShyIndex;
        }
    }
}

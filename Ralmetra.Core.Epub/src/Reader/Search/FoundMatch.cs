using System.Text;

namespace Ralmetra.Core.Epub.Reader.Search
{
    /// <summary>
    /// Znalezione wystąpienie.
    /// </summary>
    public class FoundMatch
    {
        /// <summary>
        /// Rozdział, w którym znaleziono frazę.
        /// </summary>
        public Container.Chapter FoundIn { get; set; }

        /// <summary>
        /// W którym miejscu rozdziału znajduje się fraza.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Procentowa pozycja w całej książce.
        /// </summary>
        public int PercentInBook { get; set; }

        /// <summary>
        /// Znaleziona fraza.
        /// </summary>
        public string FoundPhrase { get; set; }

        /// <summary>
        /// Tekst (kontekst) przed frazą.
        /// </summary>
        public string TextBefore { get; set; }

        /// <summary>
        /// Tekst (kontekst) za frazą.
        /// </summary>
        public string TextAfter { get; set; }

        /// <summary>
        /// Gets position for search to start from next time (or this position plus one).
        /// </summary>
        /// <returns></returns>
        public int NextSearchStartPosition()
        {
            // Offsets are UTF-8 byte positions, so the phrase length is counted in bytes: "żółw"
            // adds 7, not 4.
            return Offset + System.Text.Encoding.UTF8.GetByteCount(FoundPhrase);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return TextBefore + "||" + FoundPhrase + "||" + TextAfter;
        }

        /// <summary>Gets number of words that are in FoundPhrase.</summary>
        public int GetPhraseWordCount()
        {
            if (string.IsNullOrEmpty(FoundPhrase)) return 0;
            // Consecutive spaces count as extra, empty words.
            return FoundPhrase.Split(new[] { ' ' }).Length;
        }

        /// <summary>
        /// Gets first word of a <see cref="FoundPhrase"/> (everything before first space).
        /// </summary>
        public string GetFirstWord()
        {
            // A null FoundPhrase throws here, unlike GetPhraseWordCount.
            var idx = FoundPhrase.IndexOf(' ');
            if (idx == -1)
                return FoundPhrase;
            else
                return FoundPhrase.Substring(0, idx);
        }
    }
}

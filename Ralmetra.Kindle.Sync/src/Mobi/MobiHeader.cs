using Optional;

namespace Ralmetra.Kindle.Sync.Mobi
{
    /// <summary>
    /// Nag³ówek pliku Mobi. Przetrzymuje informacje o d³ugoœci segmentu s³ownika.
    /// </summary>
    public class MobiHeader
    {
        /// <summary>
        /// Tworzy obiekt reprezentuj¹cy nag³ówki pliku Mobi.
        /// </summary>
        /// <param name="mobi6TextLength">D³ugoœæ rozpakowanego Mobi6 s³ownika w bajtach.</param>
        /// <param name="kf8TextLength">D³ugoœæ rozpakowanego Kf8 s³ownika w bajtach.</param>
        public MobiHeader(int mobi6TextLength, Option<int> kf8TextLength)
        {
            // The Mobi6 length is always present; the Kf8 length exists only for files that
            // include a KF8 section.
            Mobi6TextLength = mobi6TextLength;
            Kf8TextLength = kf8TextLength;
        }

        /// <summary>
        /// D³ugoœæ rozpakowanego Mobi6 s³ownika w bajtach.
        /// </summary>
        public int Mobi6TextLength { get; }

        /// <summary>
        /// D³ugoœæ rozpakowanego Kf8 s³ownika w bajtach.
        /// </summary>
        public Option<int> Kf8TextLength { get; }
    }
}

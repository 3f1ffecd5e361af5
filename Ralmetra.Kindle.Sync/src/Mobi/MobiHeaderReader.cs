using System;
using System.IO;
using Ralmetra.Core.MobiSlim;
using Optional;

namespace Ralmetra.Kindle.Sync.Mobi
{
    /// <summary>
    /// Klasa pozwalaj¹ca wyci¹gn¹æ informacje o d³ugoœci S³ownika.
    /// </summary>
    public class MobiHeaderReader : IMobiHeaderReader
    {
        /// <summary>
        /// Odczytuje informacje o d³ugoœci S³ownika.
        /// </summary>
        /// <param name="stream">Strumieñ zawieraj¹cy zawartoœæ Mobi.</param>
        /// <returns>Struktura danych <see cref="MobiHeader"/> z informacjami o d³ugoœci.</returns>
        /// <exception cref="ArgumentNullException">Podano <c>null</c> jako strumieñ.</exception>
        /// <exception cref="InvalidDataException">Próba wczytania pliku o nieprawid³owej strukturze.</exception>
        public MobiHeader Read(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The MobiHeader is built from the primary header and, if present, the secondary one;
            // a missing secondary header gives None instead of an error.
            var mobiFile = SlimMobiFile.Load(stream);
            int mobi6TextLength = mobiFile.PrimaryHeader.UncompressedTextLength;
            Option<int> kf8TextLength = Optional.OptionExtensions.SomeNotNull(mobiFile.SecondaryHeader).Map(header => header.UncompressedTextLength);

            return new MobiHeader(mobi6TextLength, kf8TextLength);
        }
    }
}

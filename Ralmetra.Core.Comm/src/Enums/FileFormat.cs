using System;

namespace Ralmetra.Core.Comm.Enums
{
    /// <summary>
    /// Powers of two, so several formats can be combined in one value. This is a different
    /// numbering from DrmFileType.
    /// </summary>
    [Flags]
    public enum FileFormat
    {
        EPUB = 0x01,
        PDF = 0x02,
        AUDIO = 0x04,
        MOBI = 0x08,
        // The older app's screens' (Ralmetra) name for an e-book in either format.
        PdfEpub = EPUB | PDF
    }
}

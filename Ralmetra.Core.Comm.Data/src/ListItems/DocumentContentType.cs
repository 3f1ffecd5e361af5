using System;

namespace Ralmetra.Core.Comm.Data.ListItems
{
    /// <summary>
    /// Content formats of a document; they combine as flags (a short on the wire), numbered as
    /// FileFormat and the reader's ContentType are.
    /// </summary>
    [Flags]
    public enum DocumentContentType : short
    {
        NONE = 0,
        EPUB = 1,
        PDF = 2,
        AUDIO = 4,
        MOBI = 8,
        Mobi9 = 16,
        BOOK_SOURCE = 32,

        Unknown = NONE,
        Epub = EPUB,
        Ebook = EPUB,
        Audio = AUDIO,
        MP3 = AUDIO,
        Pdf = PDF,
        Mobi = MOBI,
    }
}

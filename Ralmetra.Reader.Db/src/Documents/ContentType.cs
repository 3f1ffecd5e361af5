/*
 * Flags enum of content formats with one bit each, so a mask such as EPUB | AUDIO = 5 marks
 * several; the remaining names are aliases.
 */
using System;

namespace Ralmetra.Reader.Db.Documents
{
    [Flags]
    public enum ContentType
    {
        NONE    = 0,
        EPUB    = 1 << 0,
        PDF     = 1 << 1,
        AUDIO   = 1 << 2,
        MOBI    = 1 << 3,
        NA      = NONE,
        ePub    = EPUB,
        Undefined = NONE,
        Epub    = EPUB,
        Pdf     = PDF,
        Audio   = AUDIO,
        Audiobook = AUDIO,
        Mobi    = MOBI
    }
}

/*
 * Immutable record pairing a book id with a file path; the constructor throws on a zero or
 * negative id and on a null, empty or whitespace path.
 */
using System;

namespace Ralmetra.Kindle.UsbCommon
{
    public class DeviceBookMeta
    {
        public long BookId { get; }
        public string FilePath { get; }

        public DeviceBookMeta(long bookId, string filePath)
        {
            if (bookId <= 0)
                throw new ArgumentOutOfRangeException(nameof(bookId), bookId, "must be positive");
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            this.BookId = bookId;
            this.FilePath = filePath;
        }
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using Ralmetra.Kindle.Common.Db;

namespace Ralmetra.Kindle.Common.Storage
{
    /// <summary>
    /// Local cache of books: one directory per book holding its cover and one content file per
    /// Kindle (the content is licensed to a device).
    /// </summary>
    public interface IBooksStorage
    {
        Task StoreBookContentAsync(long bookId, KindleDevice device, Stream book, bool force = false);

        /// <summary>Path of the stored cover, null when none is stored.</summary>
        Task<string> GetBookCoverPathAsync(long bookId);

        string GetCoverPath(long bookId);

        Task<Stream> OpenBookAsync(long bookId, KindleDevice device);

        Task RemoveBookAsync(long bookId);

        Task RemoveBookAsync(long bookId, KindleDevice device);

        Task UpdateBookLicensesAsync(KindleDevice device, long[] bookIds, DateTime expiration);

        /// <summary>Size of the stored content for the device, null when none is stored.</summary>
        long? ContentIsStored(long bookId, KindleDevice device);

        bool CoverIsStored(long bookId);

        Task ClearAsync();

        string GetAbsolutePath(string fileName);

        void TryCancelTasks();
    }
}

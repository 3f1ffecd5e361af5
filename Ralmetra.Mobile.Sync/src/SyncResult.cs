/*
 * Carries the outcome of a sync: confirmed publication downloads and ids of books to remove. The
 * constructor is private, so instances come only from the three factories. The factories reject
 * null sequences, and the empty-result factory and the removal-only factory fill in empty
 * sequences.
 */
using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Mobile.Sync;

public class SyncResult
{
    private SyncResult(IEnumerable<PublicationId> confirmedDownloads, IEnumerable<long> booksToRemove)
    {
        ConfirmedDownloads = confirmedDownloads;
        BooksToRemove = booksToRemove;
    }

    public IEnumerable<PublicationId> ConfirmedDownloads { get; }

    public IEnumerable<long> BooksToRemove { get; }
    
    /// <summary>
    /// Both sequences are empty.
    /// </summary>
    public static SyncResult EmptySyncResult() => new([], []);

    /// <summary>
    /// Throws ArgumentNullException for either null argument before building the result.
    /// </summary>
    public static SyncResult FullSyncResult(IEnumerable<PublicationId> confirmedDownloads, IEnumerable<long> booksToRemove)
    {
        if (confirmedDownloads == null)
        {
            throw new ArgumentNullException(nameof(confirmedDownloads));
        }
        if (booksToRemove == null)
        {
            throw new ArgumentNullException(nameof(booksToRemove));
        }
        return new SyncResult(confirmedDownloads, booksToRemove);
    }
    
    /// <summary>
    /// Removal-only result: confirmed downloads are empty, and a null removal list is rejected.
    /// </summary>
    public static SyncResult BooksToRemoveResult(IEnumerable<long> booksToRemove)
    {
        if (booksToRemove == null)
        {
            throw new ArgumentNullException(nameof(booksToRemove));
        }
        return new SyncResult([], booksToRemove);
    }
}

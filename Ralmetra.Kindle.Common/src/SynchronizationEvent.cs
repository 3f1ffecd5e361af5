namespace Ralmetra.Kindle.Common
{
    public enum SynchronizationState
    {
        InProgress,
        Finished
    }

    /// <summary>
    /// Progress of the book transfer that SynchronizationFlow reports: the books still left
    /// (counting the current one) out of all books of the pass, or the end of the pass.
    /// </summary>
    public sealed class SynchronizationEvent
    {
        private SynchronizationEvent(SynchronizationState state, int booksLeft, int booksCount)
        {
            State = state;
            BooksLeft = booksLeft;
            BooksCount = booksCount;
        }

        public SynchronizationState State { get; }

        public int BooksLeft { get; }

        public int BooksCount { get; }

        public static SynchronizationEvent InProgress(int booksLeft, int booksCount) =>
            new SynchronizationEvent(SynchronizationState.InProgress, booksLeft, booksCount);

        public static SynchronizationEvent Finished() => new SynchronizationEvent(SynchronizationState.Finished, 0, 0);

        public override string ToString() => $"{State} {BooksLeft}/{BooksCount}";
    }
}

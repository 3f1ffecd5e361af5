using System;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>How far a book was read on the Kindle, to be sent to the server as a read session.</summary>
    public sealed class ReadBookData
    {
        public ReadBookData(long bookId, int furthestPercent, long wordCount, long furthestPoint, int? previousPercent)
        {
            if (furthestPercent < 0 || furthestPercent > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(furthestPercent), furthestPercent, "Must be in range <0,100>");
            }

            BookId = bookId;
            FurthestPercent = furthestPercent;
            WordCount = wordCount;
            FurthestPoint = furthestPoint;
            PreviousPercent = previousPercent;
        }

        public long BookId { get; }
        public int FurthestPercent { get; }
        public long WordCount { get; }
        public long FurthestPoint { get; }

        /// <summary>The percent sent before, null for a book not reported yet.</summary>
        public int? PreviousPercent { get; }

        public override string ToString() => $"book {BookId}: {PreviousPercent?.ToString() ?? "-"}% -> {FurthestPercent}% (point {FurthestPoint}, {WordCount} words)";
    }
}

/*
 * A validated snapshot of one publication's reading progress, plus its conversion into a server
 * reading-session packet. The constructor enforces the value ranges. HasProgressChanged and
 * CanBeSendInStats compare the current percent with the previous one. ToBookReadSessions turns the
 * gap between the two percents into a single range of words read.
 */
using System;
using Ralmetra.Core.Comm.Packets.Requests.Stats;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Linq;

namespace Ralmetra.Kindle.Sync.Stats;

public class ReadBookData
{
    public ReadBookData(long remoteId, Guid localId, int furthestPercent, Option<int> previousPercent, long wordCount, long furthestPoint)
    {
        // RemoteId, WordCount and FurthestPoint must be positive, and both percents must be within
        // 0..100. A None previous percent passes its check.
        if (remoteId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(remoteId), remoteId, "Must have positive value");
        }
        
        if (furthestPercent < 0 || furthestPercent > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(furthestPercent),furthestPercent, "Must be in range <0,100>");
        }
        
        if (previousPercent.Map(x => x < 0 || x > 100).ValueOr(false))
        {
            throw new ArgumentOutOfRangeException(nameof(previousPercent), previousPercent, "Must be in range <0,100>");
        }
        
        if (wordCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(wordCount), wordCount, "Must have positive value ");
        }
        
        if (furthestPoint <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(furthestPoint), furthestPoint, "Must have positive value");
        }
        
        RemoteId = remoteId;
        LocalId = localId;
        FurthestPercent = furthestPercent;
        PreviousPercent = previousPercent;
        WordCount = wordCount;
        FurthestPoint = furthestPoint;
    }

    public long RemoteId { get; }
    
    public Guid LocalId { get; }
    
    public int FurthestPercent { get; }
    
    public Option<int> PreviousPercent { get; }
    
    public long WordCount { get; }
    
    public long FurthestPoint { get; }

    /// <summary>
    /// With no previous percent, progress counts as changed here and as sendable below.
    /// </summary>
    public bool HasProgressChanged()
        => PreviousPercent.Map(x => x != FurthestPercent).ValueOr(true);

    public bool CanBeSendInStats()
        => PreviousPercent.Map(x => x < FurthestPercent).ValueOr(true);

    public Option<BookReadSessions> ToBookReadSessions(DateTimeOffset lastSyncDate)
    {
        if (!HasProgressChanged())
        {
            return Option.None<BookReadSessions>();
        }

        // Word indices come from percents by integer division. For example, with WordCount 1000,
        // previous 20% and current 45%, readWords is 450 and the range runs from word 200 to word
        // 449. With no previous percent, the range starts at word 0.
        var readWords = FurthestPercent * WordCount / 100;
        
        this.LogDebug($"{nameof(FurthestPercent)}: {FurthestPercent} {nameof(WordCount)}: {WordCount}");
        
        var readRegions = new ReadRegions();
        // The whole book is registered as one chapter that starts at 0 and holds WordCount words.
        readRegions.EnteredChapter(0, (int)WordCount);

        var endWordIndex = (int)Math.Min(readWords, WordCount) - 1;

        var beginWordIndex = PreviousPercent.Map(x => (int)(x * WordCount / 100)).ValueOr(0);

        // An empty or inverted range yields None. For example, with WordCount 10, previous 41% and
        // current 50%, both the begin and end indices are 4.
        if (endWordIndex <= beginWordIndex)
        {
            return Option.None<BookReadSessions>();
        }

        readRegions.ReadWords(beginWordIndex, endWordIndex);
        
        // The session reports the words up to the current position, a fixed read time of one
        // second, the local UTC offset in whole hours and the seconds elapsed since lastSyncDate.
        var singleReadSession = new SingleReadSession
        {
            WordCount = (int) readWords,
            TimeZoneUtsOffset = (int)DateTimeOffset.Now.Offset.TotalHours,
            WasListening = false,
            ReadTimeSeconds = 1,
            TimeOffsetSeconds = (int)DateTimeOffset.UtcNow.Subtract(lastSyncDate).TotalSeconds,
            ReadRegions = System.Text.Encoding.UTF8.GetBytes(readRegions.Serialize())
        };

        var result = new BookReadSessions { BookId = RemoteId };
        result.AddReadSession(singleReadSession);

        return result.Some<BookReadSessions>();
    }
    
    public override string ToString()
    {
        return
            $"{nameof(RemoteId)}: {RemoteId}, " +
            $"{nameof(LocalId)}: {LocalId}, " +
            $"{nameof(FurthestPercent)}: {FurthestPercent}," +
            $"{nameof(PreviousPercent)}: {PreviousPercent}, " +
            $"{nameof(WordCount)}: {WordCount}, " +
            $"{nameof(FurthestPoint)}: {FurthestPoint}";
    }
}

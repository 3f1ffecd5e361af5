/*
 * Fills a LoginRequest with reading statistics not yet sent. Sessions are grouped per book by
 * publication remote id and converted to SingleReadSession records. They are added to the request
 * book by book, and then SaveSessions is called.
 */
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Stats;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.IoC;
using System.Text;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class LoginRequestExtensions
{
    public static void SetupReadSessionData(this LoginRequest request, IEnumerable<ITimeStats> notSendStats)
    {
        var log = IoCContainer.Instance.Resolve<ILogService>();
        log.Debug(request, "SetupReadSessionData start");
        var readingSessions = new Dictionary<long, BookReadSessions>();
        foreach (var session in notSendStats)
        {
            if (!readingSessions.ContainsKey(session.Publication.RemoteId))
            {
                readingSessions[session.Publication.RemoteId] =
                    new BookReadSessions { BookId = session.Publication.RemoteId };
            }

            var bookReadSession = readingSessions[session.Publication.RemoteId];
            // TimeOffsetSeconds is how long ago the session started, measured at call time and
            // truncated: a start 90.7 s ago gives 90. A missing word count becomes -1, and missing
            // regions become an empty byte array. Present regions are UTF-8 encoded.
            var singleReadSession = new SingleReadSession
            {
                ReadTimeSeconds = session.LengthInSeconds,
                TimeOffsetSeconds = (int)DateTimeOffset.Now.Subtract(session.LocalStartTime).TotalSeconds,
                TimeZoneUtsOffset = session.UtcOffsetHours,
                WordCount = session.WordCount.ValueOr(-1),
                ReadRegions = session.SerializedRegions.Map(regions => Encoding.UTF8.GetBytes(regions))
                    .ValueOr(Array.Empty<byte>()),
                WasListening = session.WasListen
            };
            bookReadSession.AddReadSession(singleReadSession);
            log.Debug(request,
                $@"SetupReadSessionData added session for BookId={bookReadSession.BookId}: ReadTimeSeconds={singleReadSession.ReadTimeSeconds} TimeOffsetSeconds={singleReadSession.TimeOffsetSeconds} TimeZoneUtsOffset={singleReadSession.TimeZoneUtsOffset} WordCount={singleReadSession.WordCount} WasListening={singleReadSession.WasListening}");
        }

        // Only books with a positive session count are added; SaveSessions runs even when
        // notSendStats is empty.
        foreach (var readingSession in readingSessions.Values.Where(x => x.SessionCount > 0))
        {
            request.AddReadStats(readingSession);
        }

        request.SaveSessions();
    }
    
}

/*
 * Collects reading-time records that have not been sent yet and groups the usable ones by document
 * into read-session batches on a login request. It then saves those sessions and returns the ids
 * of the records it included. Records that are rejected are marked as sent at once, so later calls
 * never pick them up again. Included records are left unmarked, and only their ids are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Stats;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync
{
	static class TimeStatsRetriever
	{
		/// <summary>
		/// 43200 seconds is 12 hours, and any record that claims a longer read is dropped.
		/// </summary>
		private const int SESSION_TIME_TOO_LONG_SEC = 43200;

		public static IEnumerable<long> SetupReadSessionData(this LoginRequest request)
		{
			Log.Verbose(request, "TimeStatsRetriever.SetupReadSessionData start");
			var result = new List<long>();

			var bookSessions = new Dictionary<long, BookReadSessions>();
			foreach (var ts in TimeStatsInfo.GetNotSendStats())
			{
				if (ts.ReadTimeSeconds > SESSION_TIME_TOO_LONG_SEC)
				{
					TimeStatsInfo.MarkStatAsSend(ts.Id);
					Log.Verbose(request, $"TimeStatsRetriever.SetupReadSessionData ReadTimeSeconds > {SESSION_TIME_TOO_LONG_SEC}, skipped");
					continue;
				}

				if (ts.VersionId <= 0)
				{
					TimeStatsInfo.MarkStatAsSend(ts.Id);
					continue;
				}

				var version = VersionInfo.getById(ts.VersionId);
				if (version == null)
				{
					TimeStatsInfo.MarkStatAsSend(ts.Id);
					continue;
				}

				if (version.DocumentCategory.IsApplication || version.IsManual || version.IsSample)
				{
					TimeStatsInfo.MarkStatAsSend(ts.Id);
					continue;
				}
				if (!bookSessions.ContainsKey(version.DocumentId))
				{
					bookSessions[version.DocumentId] = new BookReadSessions {BookId = version.DocumentId};
				}

				var bs = bookSessions[version.DocumentId];
				var session = new SingleReadSession {ReadTimeSeconds = ts.ReadTimeSeconds};
				// This is the number of seconds since the session started locally, so a start 90
				// seconds ago gives 90.
				session.TimeOffsetSeconds = (int) (DateTime.Now.Subtract(ts.LocalStartTime)).TotalSeconds;
				// When no offset was stored, the device's current offset is used, cut to whole
				// hours, so +5:30 becomes 5.
				session.TimeZoneUtsOffset = ts.UtcOffset == null ? (int)DateTimeOffset.Now.Offset.TotalHours : (int)ts.UtcOffset;
				session.WordCount = ts.WordCount ?? -1;
				session.ReadRegions = Encoding.UTF8.GetBytes(ts.RegionsSerialized ?? string.Empty);
				session.WasListening = ts.WasListen;

				bs.AddReadSession(session);

				result.Add(ts.Id);
			}

			foreach (var bookRs in bookSessions.Values.Where((x) => x.SessionCount > 0))
			{
				request.AddReadStats(bookRs);
			}

			request.SaveSessions();

			return result;
		}

	}
}

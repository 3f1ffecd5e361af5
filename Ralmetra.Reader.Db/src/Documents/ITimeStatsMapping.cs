/*
 * Declares the store for reading-time statistics. It offers totals and averages for read time,
 * word count and books read, each with an optional start date. It also covers today's stats,
 * clearing by an optional version id, per-version stats lists and tracking which stat records have
 * been sent.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Documents {
	interface ITimeStatsMapping {
		int TodayReadTime { get; }

		int TotalReadTime(DateTime? since);
		int AvarageReadTime(DateTime? since);
		int AvarageWordCount(DateTime? since);
		int TotalWordCount(DateTime? since);
		int BookReadCount(DateTime? since);

		void UpdateTodayStats(TimeStatsInfo stats);
		void clearStats(long? versionId);

		void markAllAsSend();
		void markVersionStatsAsSend(long versionId);
		List<TimeStatsInfo> getStats(VersionInfo ver, DateTime? lastSync);
		List<TimeStatsInfo> getStatsForExport(VersionInfo ver);

		IEnumerable<TimeStatsInfo> GetNotSendStats();
		void MarkStatAsSend(long statsId);
		/// <summary>
		/// Takes a sequence of stat record ids, alongside the single-id MarkStatAsSend above.
		/// </summary>
		void MarkStatsAsSend(IEnumerable<long> statsIds);

		void MarkSessionFinished();

		TimeStatsInfo GetStatsInfo(long id);
	}
}

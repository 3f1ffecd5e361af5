using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Reader.Db.Sql.Documents;
using TimeStatsCache = Ralmetra.Reader.Db.Documents.TimeStatsCache;

namespace Ralmetra.Reader.Db.Documents
{
	/// <summary>
	/// Reader time statistics.
	/// Time can be tracked for document or page of a document.
	/// </summary>
	public abstract class TimeStatsInfo : DocObject
	{
		#region Constants

		/// <summary>
		/// Determines for how many days to keep the statistics.
		/// </summary>
		internal const int STATS_RETENTION_DAYS = 15;

		/// <summary>
		/// Cache retriever.
		/// </summary>
		static readonly IStatsCacheRetriever cacheHelper;

		/// <summary>
		/// Cache.
		/// </summary>
		internal static TimeStatsCache Cache { get { return cache; } }
		/// <summary>
		/// Cache.
		/// </summary>
		static readonly TimeStatsCache cache;

		/// <summary>
		/// Mapping object.
		/// </summary>
		static readonly ITimeStatsMapping mapping = new SqlTimeStatsMapping();

		#endregion

		/// <summary>
		/// Static constructor.
		/// </summary>
		static TimeStatsInfo()
		{
			// The mapping doubles as the cache's data source, so SqlTimeStatsMapping must
			// implement IStatsCacheRetriever. If it does not, this cast throws inside the type
			// initializer and every static member of TimeStatsInfo becomes unusable.
			cacheHelper = (IStatsCacheRetriever)mapping;
			// The field initializer for mapping runs before this constructor body, so the cast
			// above sees a non-null mapping and the cache gets a ready helper.
			cache = new TimeStatsCache(cacheHelper);
		}

		/// <summary>
		/// Returns total read time for today in minutes.
		/// </summary>
		public static int TodayReadTimeMinutes
		{
			// Answered by the cache rather than by a fresh database query.
			get { return cache.TodayReadTimeMinutes(); }
		}

		#region Abstract properties

		/// <summary>
		/// Regions that were read during a measured session.
		/// </summary>
		public abstract string RegionsSerialized { get; }

		#endregion

		#region Public properties

		/// <summary>
		/// Gets/sets the statistics id.
		/// </summary>
		public virtual long Id { get; protected set; }

		/// <summary>
		/// Gets/sets the id of the corresponding version.
		/// </summary>
		public virtual long VersionId { get; protected set; }

		/// <summary>
		/// Gets/sets the start time.
		/// </summary>
		public virtual DateTime LocalStartTime { get; protected set; }
	
		/// <summary>
		/// Gets/sets the read time in seconds.
		/// </summary>
		public virtual int ReadTimeSeconds { get; set; }
		
		/// <summary>
		/// Gets/sets the word count read.
		/// </summary>
		public virtual int? WordCount { get; set; }

		/// <summary>
		/// Gets/sets the number of bytes seen.
		/// </summary>
		public virtual long? BytesSeen { get; set; }

		/// <summary>
		/// Gets/sets the percentage of content seen.
		/// </summary>
		public virtual int? PercentSeen { get; set; }

		/// <summary>
		/// Gets/sets the UTC time offset for the client, in minutes.
		/// </summary>
		public virtual int? UtcOffset { get; set; }

		/// <summary>
		/// Gets/sets a flag indicating whether this instance collects listen time (audio).
		/// </summary>
		public virtual bool IsAudio { get; set; }

		/// <summary>
		/// Gets/sets whether this audio track was really listen or only shown on the screen (i.e. finished in reading process).
		/// </summary>
		public virtual bool WasListen { get; set; }

		/// <summary>
		/// Gets/sets whether the document was finished during this session.
		/// </summary>
		public virtual bool IsFinished { get; set; }

	    /// <summary>
	    /// Gets/sets regions read during the measured time.
	    /// Set only for ONLINE read of Unlimited documents.
	    /// </summary>
        public virtual IReadRegions ReadRegions { get; set; }

	    #endregion

		#region Static methods

		/// <summary>
		/// Returns the total read time in seconds.
		/// </summary>
		/// <param name="since">Count the time since the given date.</param>
		public static int TotalReadTime(DateTime? since)
		{
			// The date is passed through unchanged; how a null date is handled is up to the
			// mapping.
			return mapping.TotalReadTime(since);
		}

		/// <summary>
		/// Returns the average read time in seconds.
		/// </summary>
		/// <param name="since">Count the time since the given date.</param>
		public static int AvarageReadTime(DateTime? since)
		{
			return mapping.AvarageReadTime(since);
		}

		/// <summary>
		/// Returns the average word count.
		/// </summary>
		/// <param name="since">Count the word count since the given date.</param>
		public static int AvarageWordsCount(DateTime? since)
		{
			return mapping.AvarageWordCount(since);
		}

		/// <summary>
		/// Returns the total word count.
		/// </summary>
		/// <param name="since">Count the word count since the given date.</param>
		public static int TotalWordsCount(DateTime? since)
		{
			return mapping.TotalWordCount(since);
		}

		/// <summary>
		/// Returns the number of all unique books opened by the user.
		/// </summary>
		/// <param name="since">Count books opened since the given date.</param>
		public static int ReadBookCount(DateTime? since)
		{
			return mapping.BookReadCount(since);
		}

		/// <summary>
		/// Removes all the statistics.
		/// </summary>
		/// <param name="versionId">Version for which to remove given statistics. Leave 'null' for all.</param>
		public static void clearStats(long? versionId = null)
		{
			// Rows are deleted first and the cache is dropped afterwards. Only a full clear drops
			// the cache; clearing one version leaves the cached daily figures as they are.
			mapping.clearStats(versionId);

			// clear the cache when all the stats were removed
			if (versionId == null)
				cache.ClearCache();
		}

		/// <summary>
		/// Marks all unsend stats as sent.
		/// </summary>
		public static void markAllAsSend()
		{
			mapping.markAllAsSend();
		}

		/// <summary>
		/// Marks the stats of the given version as send.
		/// </summary>
		/// <param name="versionId">Version id.</param>
		public static void markVersionStatsAsSend(long versionId)
		{
			mapping.markVersionStatsAsSend(versionId);
		}

		/// <summary>
		/// Returns all the time statistics for the given version.
		/// </summary>
		/// <param name="ver">A version.</param>
		/// <param name="lastSync">Retrieve only these stats that have 'LastStartTimeSeen' greater than this.</param>
		public static List<TimeStatsInfo> getAllStats( VersionInfo ver, DateTime? lastSync )
		{
			return mapping.getStats( ver, lastSync );
		}


		/// <summary>
		/// Returns all the time statistics for the given version.
		/// </summary>
		/// <param name="ver">A version.</param>
		public static List<TimeStatsInfo> getStatsForExport( VersionInfo ver )
		{
			return mapping.getStatsForExport( ver );
		}

		/// <summary>
		/// Returns the average read time in seconds per day from last week, for all versions.
		/// </summary>
		public static int GetAverageReadTimeSecondsInLastWeek()
		{
			// The cast truncates rather than rounds, so an average of 90.7 seconds gives 90.
			return (int)cache.GetAvgTimePerDay();
		}

		/// <summary>
		/// Returns the average reading speed from last week, in words per minute.
		/// </summary>
		public static int GetAverageWordSpeedPerMinuteInLastWeek()
		{
            // The cast truncates in the same way, so 199.9 words per minute gives 199.
            return (int) cache.GetAvgWordsPerMinute();
		}

		/// <summary>
		/// Returns the total read time in seconds in <paramref name="daysBefore"/> day.
		/// </summary>
		/// <param name="daysBefore">Day which stats will be returned. 0 - today, 1- yesterday, 2-two days ago, etc.</param>
		public static int TotalReadTimeSecondsInDayBefore(int daysBefore)
		{
			// daysBefore counts back from today, which is 0; 1 means yesterday.
			return TimeStatsInfo.Cache.GetReadTimeDaysBefore(daysBefore);
		}

		/// <summary>
		/// Returns the total read time in seconds in last week.
		/// </summary>
		public static int TotalReadTimeSecondsInLastWeek()
		{
			return TimeStatsInfo.Cache.GetLastWeekReadSeconds();
		}

		/// <summary>
		/// Updates today statistics by adding <paramref name="stats"/>.
		/// </summary>
		internal static void UpdateTodayStats(TimeStatsInfo stats)
		{
			// Adds the session to today's figures instead of replacing them. Being internal, it
			// can only be called from within this assembly.
			mapping.UpdateTodayStats(stats);
		}

		/// <summary>
		/// Loads time stats info with the given id.
		/// </summary>
		public static TimeStatsInfo GetTimeStatsInfo(long id)
		{
			return mapping.GetStatsInfo(id);
		}

		/// <summary>
		/// Returns stats that still wait for synch with server.
		/// </summary>
		public static IEnumerable<TimeStatsInfo> GetNotSendStats()
		{
			return mapping.GetNotSendStats();
		}

		/// <summary>
		/// Marks given stat as send.
		/// </summary>
		public static void MarkStatAsSend(long statId)
		{
			mapping.MarkStatAsSend(statId);
		}

		/// <summary>
		/// Marks all given stats as send.
		/// </summary>
		public static void MarkStatsAsSend(IEnumerable<long> statsIds)
		{
			mapping.MarkStatsAsSend(statsIds);
		}

		/// <summary>
		/// Marks the current session as finished.
		/// </summary>
		public static void MarkSessionFinished()
		{
			mapping.MarkSessionFinished();
		}

		#endregion
	}
}

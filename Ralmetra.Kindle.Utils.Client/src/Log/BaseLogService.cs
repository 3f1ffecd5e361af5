/*
 * Base class for log services that formats each entry, keeps a rolling in-memory trace of recent
 * entries and leaves actual output and user-id storage to subclasses. The first instance
 * constructed registers itself as the process-wide Instance that LogExtensions uses. Every
 * level-specific call funnels into the private Log, which builds the line with CreateLogMessage,
 * adds it to the shared trace when its level reaches TraceLogLevel, and passes it to the abstract
 * Log only when it reaches PrintLogLevel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using Optional;

namespace Ralmetra.Kindle.Utils.Client.Log
{
	public abstract class BaseLogService : ILogService
	{
		protected const int EventsSize = 300;
		private static readonly object TraceLock = new object();
		private const string LogDateFormat = "MM-dd HH:mm:ss.fff";
		/// <summary>
		/// Set by the first constructed subclass instance; None until then.
		/// </summary>
		internal static Option<ILogService> Instance { get; private set; }

		/// <summary>
		/// The threshold comparisons rely on the declaration order Debug &lt; Trace &lt; Warn &lt;
		/// Error.
		/// </summary>
		public enum LogLevel
		{
			[Description("DEBUG")] Debug,
			[Description("TRACE")] Trace,
			[Description("WARN")] Warn,
			[Description("ERROR")] Error
		}

		/// <summary>
		/// Shared by all subclasses and guarded by TraceLock; the newest entry is first.
		/// </summary>
		protected static List<string> Events { get; } = new List<string>(EventsSize);
		public static LogLevel PrintLogLevel { get; set; } = LogLevel.Debug;
		public static LogLevel TraceLogLevel { get; set; } = LogLevel.Warn;

		/// <summary>
		/// Returns the trace newest first, one entry per line, with a trailing newline; the join
		/// runs under the lock.
		/// </summary>
		public static string BuildTrace()
		{
			var traceBuilder = new StringBuilder();
			lock (TraceLock)
			{
				traceBuilder.AppendLine(string.Join(Environment.NewLine, Events));
			}

			return traceBuilder.ToString();
		}

		protected BaseLogService()
		{
			// Once Instance is set, later instances leave it unchanged.
			Instance.MatchNone(() =>
			{
				lock (TraceLock)
				{
					Instance = Option.Some<ILogService>(this);
				}
			});
		}

		public virtual void Dispose()
		{
			// nop
		}

		public void Debug(object target, string message) => Debug(GetTargetTag(target), message);

		public void Debug(string tag, string message) => Log(tag, LogLevel.Debug, message);

		public void Warning(object target, string message) => Log(GetTargetTag(target), LogLevel.Warn, message);

		public void Warning(object target, string message, Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException(nameof(exception));
			}

			Log(GetTargetTag(target), LogLevel.Warn, message, Option.Some(exception));
		}

		public void Warning(string tag, string message) => Log(tag, LogLevel.Warn, message);

		public void Warning(string tag, string message, Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException(nameof(exception));
			}

			Log(tag, LogLevel.Warn, message, Option.Some(exception));
		}

		public void Error(object target, string message, Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException(nameof(exception));
			}

			Log(GetTargetTag(target), LogLevel.Error, message, Option.Some(exception));
		}

		public void Error(object target, string message) => Log(GetTargetTag(target), LogLevel.Error, message);

		public void Error(string tag, string message, Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException(nameof(exception));
			}

			Log(tag, LogLevel.Error, message, Option.Some(exception));
		}

		public void Trace(object target, string message) => Trace(GetTargetTag(target), message);

		/// <summary>
		/// Trace entries always go into the rolling trace, regardless of TraceLogLevel, and are
		/// printed only when PrintLogLevel is Debug or Trace.
		/// </summary>
		public void Trace(string tag, string message)
		{
			var fullMessage = CreateLogMessage(tag, LogLevel.Trace, message, Option.None<Exception>());
			if (PrintLogLevel <= LogLevel.Trace)
			{
				Log(LogLevel.Trace, fullMessage, Option.None<Exception>());
			}
			LogTraceEvent(fullMessage);
		}

		/// <summary>
		/// Records one entry in the rolling trace, whatever its level.
		/// </summary>
		public static void LogTraceEvent(string fullMessage)
		{
			lock (TraceLock)
			{
				// Inserts at the front and trims the tail: when the 301st entry arrives, Count is
				// 301 and index 300, the oldest, is removed, leaving 300.
				Events.Insert(0, fullMessage);
				if (Events.Count > EventsSize)
				{
					Events.RemoveAt(EventsSize);
				}
			}
		}

		/// <summary>
		/// Example: key "id" and value "7" give the message "id: 7".
		/// </summary>
		public virtual void Report(object target, Exception e, string key, string value) => Error(GetTargetTag(target), key + ": " + value, e);

		public virtual void Report(object target, Exception e, string additionalInfo) =>
			Error(GetTargetTag(target), additionalInfo, e);

		private void Log(string tag, LogLevel level, string message)
		{
			Log(tag, level, message, Option.None<Exception>());
		}

		/// <summary>
		/// With the defaults TraceLogLevel Warn and PrintLogLevel Debug, Warn and Error entries go
		/// into the trace and every level is printed.
		/// </summary>
		private void Log(string tag, LogLevel level, string message, Option<Exception> exception)
		{
			var fullMessage = CreateLogMessage(tag, level, message, exception);
			if (level >= TraceLogLevel)
			{
				LogTraceEvent(fullMessage);
			}

			if (level < PrintLogLevel)
			{
				return;
			}

			Log(level, fullMessage, exception);
		}

		/// <summary>
		/// Uses the runtime type's simple name; a null target throws NullReferenceException.
		/// </summary>
		public static string GetTargetTag(object target)
		{
			return target.GetType().Name;
		}

		/// <summary>
		/// The level appears as the enum name, not its Description; the UTC timestamp has no year.
		/// With an exception, its message and stack trace are appended.
		/// </summary>
		public static string CreateLogMessage(string tag, LogLevel level, string message, Option<Exception> exception)
		{
			var date = DateTime.UtcNow.ToString(LogDateFormat);
			return exception.Map(e =>
					 $"{date} -[{level}] [{Thread.CurrentThread.ManagedThreadId}] : [{tag}] - {message} {e.Message} : {e.StackTrace}")
				.ValueOr(() => $"{date} - [{level}] [{Thread.CurrentThread.ManagedThreadId}] : [{tag}] - {message} ");
		}

		protected abstract void Log(LogLevel level, string message, Option<Exception> exception);

		public abstract void SetUserId(string userId);
	}
}

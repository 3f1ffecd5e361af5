/*
 * Static logging entry points that forward each call to the registered log service when one exists
 * and otherwise write to the console. Every public method matches on BaseLogService.Instance: the
 * some-branch calls the matching ILogService method, and the none-branch goes through DefaultLog,
 * which turns an object target into its type-name tag and ends in LogToConsole. The console
 * fallback never adds entries to the rolling trace kept by BaseLogService.
 */
using System;
using Ralmetra.Kindle.Utils.Client.Log;
using Optional;

namespace Ralmetra.Kindle.Utils.Client.Extensions
{
	public static class LogExtensions
	{
		/// <summary>
		/// Text of the warning line written to the console before every fallback message.
		/// </summary>
		private const string LoggerNotInitialized = "Logger not initialized";

		public static void LogDebug(string tag, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Debug(tag, message), () => DefaultLog(tag, BaseLogService.LogLevel.Debug, message));
		}

		public static void LogDebug(this object obj, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Debug(obj, message), () => DefaultLog(obj, BaseLogService.LogLevel.Debug, message));
		}

		/// <summary>
		/// Object overloads join the tag path through GetTargetTag, so obj must not be null here.
		/// </summary>
		private static void DefaultLog(object obj, BaseLogService.LogLevel logLevel, string message)
		{
			DefaultLog(obj, logLevel, message, Option.None<Exception>());
		}

		private static void DefaultLog(object obj, BaseLogService.LogLevel logLevel, string message, Option<Exception> exception)
		{
			LogToConsole(BaseLogService.GetTargetTag(obj), logLevel, message, exception);
		}

		/// <summary>
		/// Writes the not-initialized warning on every call, even when the message itself is then
		/// dropped because its level is below PrintLogLevel; with the default Debug threshold every
		/// level passes.
		/// </summary>
		private static void LogToConsole(string tag, BaseLogService.LogLevel logLevel, string message, Option<Exception> exception)
		{
			Console.WriteLine(NotInitializedMessage(tag));
			if (logLevel < BaseLogService.PrintLogLevel)
			{
				return;
			}

			Console.WriteLine(BaseLogService.CreateLogMessage(tag, logLevel, message, exception));
		}

		private static void DefaultLog(string tag, BaseLogService.LogLevel logLevel, string message)
		{
			DefaultLog(tag, logLevel, message, Option.None<Exception>());
		}

		private static void DefaultLog(string tag, BaseLogService.LogLevel logLevel, string message, Option<Exception> exception)
		{
			LogToConsole(tag, logLevel, message, exception);
		}

		private static string NotInitializedMessage(string tag)
		{
			return BaseLogService.CreateLogMessage(tag, BaseLogService.LogLevel.Warn, LoggerNotInitialized, Option.None<Exception>());
		}

		public static void LogError(this object obj, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Error(obj, message), () => DefaultLog(obj, BaseLogService.LogLevel.Error, message));
		}

		/// <summary>
		/// With a logger present, a null e reaches Error, which throws ArgumentNullException; in
		/// the fallback, SomeNotNull turns a null e into no exception and the message is printed
		/// without one.
		/// </summary>
		public static void LogError(this object obj, string message, Exception e)
		{
			BaseLogService.Instance.Match(
				logService => logService.Error(obj, message, e),
				() => DefaultLog(obj, BaseLogService.LogLevel.Error, message, e.SomeNotNull()));
		}

		public static void LogWarning(this object obj, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Warning(obj, message), () => DefaultLog(obj, BaseLogService.LogLevel.Warn, message));
		}

		public static void LogWarning(string tag, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Warning(tag, message), () => DefaultLog(tag, BaseLogService.LogLevel.Warn, message));
		}

		public static void LogWarning(this object obj, string message, Exception e)
		{
			BaseLogService.Instance.Match(
				logService => logService.Warning(obj, message, e),
				() => DefaultLog(obj, BaseLogService.LogLevel.Warn, message, e.SomeNotNull()));
		}

		public static void LogWarning(string tag, string message, Exception e)
		{
			BaseLogService.Instance.Match(
				logService => logService.Warning(tag, message, e),
				() => DefaultLog(tag, BaseLogService.LogLevel.Warn, message, e.SomeNotNull()));
		}

		public static void LogTrace(this object obj, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Trace(obj, message), () => DefaultLog(obj, BaseLogService.LogLevel.Trace, message));
		}

		public static void LogTrace(string tag, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Trace(tag, message), () => DefaultLog(tag, BaseLogService.LogLevel.Trace, message));
		}

		/// <summary>
		/// The argument order puts the exception before the message, unlike the other overloads;
		/// the fallback prints the message at Error level without exception details.
		/// </summary>
		public static void LogReport(this object obj, Exception e, string message)
		{
			BaseLogService.Instance.Match(
				logService => logService.Report(obj, e, message), () => DefaultLog(obj, BaseLogService.LogLevel.Error, message));
		}

		/// <summary>
		/// Blank or whitespace ids throw before the logger is consulted, so the check applies even
		/// when no logger is registered; without a logger the id is not stored anywhere.
		/// </summary>
		public static void SetUserId(string userId)
		{
			if (string.IsNullOrWhiteSpace(userId))
			{
				throw new ArgumentNullException(nameof(userId));
			}

			BaseLogService.Instance.MatchSome(logService => logService.SetUserId(userId));
		}
	}
}

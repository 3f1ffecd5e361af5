/*
 * Logging and timing helpers. Each log call goes through BaseLogService.Instance, an Optional
 * logger: when one is set the call is forwarded to it. Otherwise the console path prints a
 * not-initialized warning, builds the formatted message, raises it as a trace event at or above
 * the trace level, and prints it at or above the print level. Benchmark wraps a delegate with
 * Debug start and finish messages. StartMeasure, StopMeasure and LogElapsedTime share a static
 * dictionary of named stopwatches.
 */
using System;
using Optional;
using System.Collections.Generic;
using System.Diagnostics;
using Ralmetra.Core.Utils.Client.Log;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class LogExtensions
    {
        private const string LoggerNotInitialized = "Logger not initialized";
        
        /// <summary>
        /// Wraps one value in a lazily produced one-element sequence; a null value yields a
        /// sequence holding null.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T data)
        {
            yield return data;
        }

        /// <summary>
        /// Static and shared by all callers. StartMeasure with an existing key replaces its
        /// stopwatch, so any running measurement under that key is lost.
        /// </summary>
        private static readonly Dictionary<string, Stopwatch> Stopwatches = new Dictionary<string, Stopwatch>();
        
        /// <summary>
        /// When false, both Benchmark overloads just run the delegate, with no logging or timing.
        /// </summary>
        public static bool BenchmarkEnabled { get; set; } = true;

        public static void Benchmark(this object obj, string title, Action action)
        {
            if (!BenchmarkEnabled)
            {
                action();
                return;
            }
            
            var sw = new Stopwatch();
            // The start message is logged before the stopwatch starts, so logging time is not
            // measured. If the action throws, the finished message is never logged.
            Log(obj, title + " starts");
            sw.Start();
            action();
            sw.Stop();
            Log(obj, $"{title} finished in {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Works like the void overload but returns the function's result. Time is in whole
        /// milliseconds, so work under one millisecond reports 0.
        /// </summary>
        public static T Benchmark<T>(this object obj, string title, Func<T> func)
        {
            if (!BenchmarkEnabled)
            {
                return func();
            }
            
            var sw = new Stopwatch();
            Log(obj, title + " starts");
            sw.Start();
            var res = func();
            sw.Stop();
            Log(obj, $"{title} finished in {sw.ElapsedMilliseconds} ms");

            return res;
        }

        public static void LogDebug(string tag, string message)
        {
            // On the fallback path the string is used as the tag directly, while object overloads
            // derive the tag through GetTargetTag.
            BaseLogService.Instance.Match(logService => logService.Debug(tag, message),
                () => DefaultLog(tag, BaseLogService.LogLevel.Debug, message));
        }

        /// <summary>
        /// If message is omitted, CallerMemberName fills it with the calling member's name, so a
        /// bare obj.LogDebug() records which member ran.
        /// </summary>
        public static void LogDebug(this object obj, [System.Runtime.CompilerServices.CallerMemberName] string message = "")
        {
            BaseLogService.Instance.Match(logService => logService.Debug(obj, message),
                () => DefaultLog(obj, BaseLogService.LogLevel.Debug, message));
        }
        
        private static void DefaultLog(object obj, BaseLogService.LogLevel logLevel, string message)
        {
            DefaultLog(obj, logLevel, message, Option.None<Exception>());   
        }

        private static void DefaultLog(object obj, BaseLogService.LogLevel logLevel, string message, Option<Exception> exception)
        {
            LogToConsole(BaseLogService.GetTargetTag(obj), logLevel, message, exception);
        }
        
        /// <summary>
        /// The console path is shared by the object and tag overloads once each has a tag string.
        /// </summary>
        private static void LogToConsole(string tag, BaseLogService.LogLevel logLevel, string message, Option<Exception> exception)
        {
            // This warning prints on every fallback call, before and regardless of the print-level
            // filter.
            Console.WriteLine(NotInitializedMessage(tag));
            
            var messageToLog = BaseLogService.CreateLogMessage(tag, logLevel, message, exception);

            // Tracing and printing are filtered separately. Depending on how TraceLogLevel and
            // PrintLogLevel compare, a message can be traced but not printed, or printed but not
            // traced.
            if (logLevel >= BaseLogService.TraceLogLevel)
            {
                BaseLogService.LogTraceEvent(messageToLog);
            }
            
            if (logLevel < BaseLogService.PrintLogLevel)
            {
                return;
            }

            Console.WriteLine(messageToLog);
        }
        
        private static void DefaultLog(string tag, BaseLogService.LogLevel logLevel, string message)
        {
            DefaultLog(tag, logLevel, message, Option.None<Exception>());
        }

        private static void DefaultLog(string tag, BaseLogService.LogLevel logLevel, string message, Option<Exception> exception)
        {
            LogToConsole(tag, logLevel, message, exception);
        }
        
        private static string NotInitializedMessage(string tag) => BaseLogService.CreateLogMessage(tag, BaseLogService.LogLevel.Warn, LoggerNotInitialized, Option.None<Exception>());

        public static void LogError(this object obj, string message)
        {
            BaseLogService.Instance.Match(logService => logService.Error(obj, message),
                () => DefaultLog(obj, BaseLogService.LogLevel.Error, message));
        }
        
        public static void LogError(this object obj, string message, Exception e)
        {
            // On the fallback path SomeNotNull wraps the exception, so a null e is logged as
            // having no exception.
            BaseLogService.Instance.Match(logService => logService.Error(obj, message, e),
                () => DefaultLog(obj, BaseLogService.LogLevel.Error, message, e.SomeNotNull()));
        }
        
        public static void LogWarning(this object obj, string message)
        {
            BaseLogService.Instance.Match(logService => logService.Warning(obj, message),
                () => DefaultLog(obj, BaseLogService.LogLevel.Warn, message));
        }
        
        public static void LogWarning(string tag, string message)
        {
            BaseLogService.Instance.Match(logService => logService.Warning(tag, message),
                () => DefaultLog(tag, BaseLogService.LogLevel.Warn, message));
        }

        public static void LogWarning(this object obj, string message, Exception e)
        {
            BaseLogService.Instance.Match(logService => logService.Warning(obj, message, e),
                () => DefaultLog(obj, BaseLogService.LogLevel.Warn, message, e.SomeNotNull()));
        }
        
        public static void LogWarning(string tag, string message, Exception e)
        {
            BaseLogService.Instance.Match(logService => logService.Warning(tag, message, e),
                () => DefaultLog(tag, BaseLogService.LogLevel.Warn, message, e.SomeNotNull()));
        }

        public static void LogTrace(this object obj, string message)
        {
            BaseLogService.Instance.Match(logService => logService.Trace(obj, message),
                () => DefaultLog(obj, BaseLogService.LogLevel.Trace, message));
        }
        
        public static void LogTrace(string tag, string message)
        {
            BaseLogService.Instance.Match(logService => logService.Trace(tag, message),
                () => DefaultLog(tag, BaseLogService.LogLevel.Trace, message));
        }
        
        public static void LogReport(this object obj, Exception e, string message)
        {
            // On the fallback path the exception is not included; only message is printed, at
            // Error level.
            BaseLogService.Instance.Match(logService => logService.Report(obj, e, message),
                () => DefaultLog(obj, BaseLogService.LogLevel.Error, message));
        }
        
        /// <summary>
        /// The exception reported with its own message.
        /// </summary>
        public static void LogReport(this object obj, Exception e) => obj.LogReport(e, e.Message);

        /// <summary>
        /// Unlike the object overload, this one rejects a null tag, exception or message before
        /// logging.
        /// </summary>
        public static void LogReport(string tag, Exception e, string message)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }
            
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            BaseLogService.Instance.Match(logService => logService.Report(tag, e, message),
                () => DefaultLog(tag, BaseLogService.LogLevel.Error, message));
        }

        public static void LogReport(this object obj, Exception e, string message, Option<string> hiddenInfo)
        {
            var safeObj = obj ?? throw new ArgumentNullException(nameof(obj));
            var safeEx = e ?? throw new ArgumentNullException(nameof(e));
            var safeMessage = message ?? throw new ArgumentNullException(nameof(message));
            // hiddenInfo reaches only a configured logger; the console fallback drops it along
            // with the exception.
            BaseLogService.Instance.Match(logService => logService.Report(safeObj, safeEx, safeMessage, hiddenInfo),
                () => DefaultLog(obj, BaseLogService.LogLevel.Error, message));
        }
        
        private static void Log(object obj, string message)
        {
            BaseLogService.Instance.Match(logService => logService.Debug(obj, message),
                () => DefaultLog(obj, BaseLogService.LogLevel.Debug, message));
        }

        /// <summary>
        /// Because of Conditional, calls and their argument evaluation are left out unless the
        /// BENCHMARK symbol is defined where the call is built.
        /// </summary>
        [Conditional("BENCHMARK")]
        public static void StartMeasure(string key, string message)
        {
            var sw = new Stopwatch();
            sw.Start();
            
            // The merge keeps the new stopwatch, so restarting a key times it again from zero.
            Stopwatches.InsertOrUpdate(key, sw, (old, n) => n);
            LogWarning("Benchmark","[StartMeasure] " + message);
        }

        [Conditional("BENCHMARK")]
        public static void StopMeasure(string key, string message)
        {
            // An unknown key is ignored. A known stopwatch is stopped but stays stored, so later
            // LogElapsedTime or StopMeasure calls report the same frozen total.
            Stopwatches.Contains(key).MatchSome(sw =>
            {
                sw.Stop();
                LogWarning("Benchmark", $"[StopMeasure] {message} total ms : {sw.ElapsedMilliseconds}");
            });
        }

        [Conditional("BENCHMARK")]
        public static void LogElapsedTime(string key, string message)
        {
            // Reads the elapsed time without stopping, giving split times for a running
            // measurement.
            Stopwatches.Contains(key).MatchSome(sw =>
            {
                LogWarning("Benchmark", $"[LogElapsedTime] {message} total ms : {sw.ElapsedMilliseconds}");
            });
        }
    }
}

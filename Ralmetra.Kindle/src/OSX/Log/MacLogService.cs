/*
 * Routes application logging to log4net and error reports to App Center on macOS, exposed as a
 * lazily created singleton. Init registers the crash-on-exception default. When an App Center id
 * is configured, Init also starts Analytics and Crashes, and on its first such call it hooks the
 * domain, Xwt and task-scheduler unhandled-exception events. Every tracked error, whether reported
 * explicitly or caught by those hooks, carries an attachment holding the tail of the log4net file
 * appender's log. The app delegate stored by Init supplies the user name that is set before each
 * unhandled error is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using log4net;
using log4net.Appender;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Utils.Client.Log;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using Xwt;

namespace Ralmetra.Kindle.OSX.Log
{
    public class MacLogService : BaseLogService, IMacLogService
    {
        /// <summary>
        /// Matches the Crashes.GetErrorAttachments callback signature; the report itself is not
        /// used.
        /// </summary>
        private static IEnumerable<ErrorAttachmentLog> GetErrorAttachments(ErrorReport errorReport)
        {
            return GetErrorAttachments();
        }

        /// <summary>
        /// Builds a single text attachment named after AppConstants.LogFile; its text is empty when
        /// no log file can be read.
        /// </summary>
        private static ErrorAttachmentLog[] GetErrorAttachments()
        {
            return new[] { ErrorAttachmentLog.AttachmentWithText(ReadReport(), AppConstants.LogFile) };
        }

        private static string ReadReport()
        {
            try
            {
                // Follows the logger, its repository and the first FileAppender to that appender's
                // file path, and reads the file only when the path is non-empty and exists on
                // disk; any missing link yields an empty string.
                var option = Logger.Logger
                    .SomeNotNull()
                    .FlatMap(x => x.Repository.SomeNotNull())
                    .FlatMap(x => x.GetAppenders().OfType<FileAppender>().FirstOrNone())
                    .Map(x => x.File)
                    .Filter(file => !string.IsNullOrEmpty(file) && System.IO.File.Exists(file))
                    .Map(ReadLogFile);

                return option.ValueOr(string.Empty);
            }
            catch (Exception e)
            {
                // A failure while reading is logged and turned into an empty attachment, so the
                // error report itself still goes out.
                Logger.Error(nameof(ReadReport), e); 
                return string.Empty;
            }
        }

        private static string ReadLogFile(string filePath)
        {
            // Shared read-write access lets the file be opened while log4net may still hold it
            // open for writing.
            using (var fs = new System.IO.FileStream(filePath,
                System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            using (var sr = new System.IO.StreamReader(fs))
            {
                var lines = new List<string>();
                var currentLine = string.Empty;

                while ((currentLine = sr.ReadLine()) != null)
                {
                    lines.Add(currentLine);
                    if (lines.Count > 300)
                    {
                        lines.RemoveAt(0);
                    }
                }

                return string.Join(Environment.NewLine, lines);
            }
        }

        /// <summary>
        /// Lazy creation together with the private constructor keeps this the only instance.
        /// </summary>
        public static IMacLogService Instance => InstanceLazy.Value;

        private MacLogService()
        {
        }

        public void Init(AppDelegate appDelegate)
        {
            // The lock serialises concurrent Init calls around the shared static flag.
            lock (InitLock)
            {
                using (var dict = NSDictionary.FromObjectsAndKeys(new object[] { true }, new object[] { "NSApplicationCrashOnExceptions" }))
                {
                    NSUserDefaults.StandardUserDefaults.RegisterDefaults(dict);
                }

                // Without a configured App Center id nothing below runs, so no handlers are hooked
                // and no delegate is stored.
                AppConstants.AppCenterId.MatchSome(appId =>
                {
                    if (AppConstants.EnableDebugLog)
                    {
                        AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
                    }

                    AppCenter.Start(appId, typeof(Analytics), typeof(Crashes));
                    Crashes.GetErrorAttachments = GetErrorAttachments;

                    // The delegate is replaced on every call, but the handlers are added only
                    // once, so repeated Init calls do not make each unhandled error report twice.
                    _appDelegate = appDelegate;

                    if (_isInitialized)
                    {
                        return;
                    }

                    _isInitialized = true;
                    RegisterEventHandlers();
                });
            }
        }

        public override void SetUserId(string userId)
        {
            // Blank or whitespace ids are rejected with ArgumentNullException instead of being
            // sent.
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentNullException(nameof(userId));
            }

            AppCenter.SetUserId(userId);
        }

        private void RegisterEventHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.UnhandledException += Application_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        public override void Report(object target, Exception e, string additionalInfo)
        {
            // The base report runs first, then the same exception goes to App Center with the log
            // tail attached.
            base.Report(target, e, additionalInfo);

            Crashes.TrackError(e, null, GetErrorAttachments());
        }

        public override void Report(object target, Exception e, string key, string value)
        {
            base.Report(target, e, key, value);

            Crashes.TrackError(e, null, GetErrorAttachments());
        }

        private void Application_UnhandledException(object sender, ExceptionEventArgs e)
        {
            e.ErrorException.SomeNotNull().MatchSome(TrackError);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            (e.ExceptionObject as Exception).SomeNotNull().MatchSome(TrackError);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            e.Exception.SomeNotNull().MatchSome(TrackError);
        }

        private void TrackError(Exception exception)
        {
            // The handlers that call this are hooked only after Init has stored the delegate, so
            // it is set here.
            AppCenter.SetUserId(_appDelegate.GetUserName());

            Crashes.TrackError(exception, null, GetErrorAttachments());

            // Blocks the raising thread for three seconds before the handler returns.
            Thread.Sleep(3000);
        }

        protected override void Log(LogLevel level, string message, Option<Exception> exception)
        {
            // Trace is written at log4net Info level; any level not listed here is dropped without
            // output.
            switch (level)
            {
                case LogLevel.Debug:
                    exception.Match(e => Logger.Debug(message, e), () => Logger.Debug(message));
                    break;
                case LogLevel.Trace:
                    exception.Match(e => Logger.Info(message, e), () => Logger.Info(message));
                    break;
                case LogLevel.Warn:
                    exception.Match(e => Logger.Warn(message, e), () => Logger.Warn(message));
                    break;
                case LogLevel.Error:
                    exception.Match(e => Logger.Error(message, e), () => Logger.Error(message));
                    break;
            }
        }

        private static readonly Lazy<IMacLogService> InstanceLazy =
            new Lazy<IMacLogService>(() => new MacLogService());

        private static readonly ILog Logger = LogManager.GetLogger(nameof(MacLogService));
        /// <summary>
        /// Static, so it is shared by all calls, while the delegate lives on the single instance.
        /// </summary>
        private static bool _isInitialized;
        private static readonly object InitLock = new object();
        private AppDelegate _appDelegate;
    }
}

using System;
using System.IO;
using System.Reactive.Disposables;
using System.Text;
using System.Threading;
using Microsoft.AppCenter.Crashes;
using Optional;
using Ralmetra.Core.Utils.Client.Log;
using Sentry;
using Sentry.Maui;

namespace Ralmetra.Log
{
    /// <summary>
    /// The app's log service base: every logged line becomes a Sentry breadcrumb, an error with an
    /// exception is captured by Sentry, and a report (platform extras plus the rolling trace) can be
    /// saved to the log folder or attached to a tracked error. The platform head adds the system log,
    /// the platform context of events and the report extras.
    /// </summary>
    public abstract class SentryLogService : BaseLogService, ISentryLogService, Core.AudioPlayer.Services.ILogService
    {
        private const string ReportFileName = "report.txt";

        private int _initialized;
        private IDisposable _sentry = Disposable.Empty;

        /// <summary>
        /// Sets the user every later Sentry event is reported under.
        /// </summary>
        public static new void SetUserId(string userId)
        {
            SentrySdk.ConfigureScope(scope => scope.User = new SentryUser { Id = userId });
        }

        protected abstract string LogDirectoryPath { get; }

        /// <summary>
        /// Initializes Sentry once; later calls (every entry point calls Init) do nothing.
        /// </summary>
        public void Init()
        {
            if (Interlocked.Exchange(ref _initialized, 1) == 1)
            {
                return;
            }

            var options = new SentryMauiOptions();
            SetupSentry(options);
            _sentry = SentrySdk.Init(options);
            AfterFirstInit();
        }

        public virtual void SetupSentry(SentryMauiOptions options)
        {
            options.CacheDirectoryPath = LogDirectoryPath;
            options.SetBeforeSend(ev =>
            {
                ev.SetExtra("Trace", BuildTrace());
                AppendPlatformContext(ev);
                return ev;
            });
        }

        protected override void ApplyUserId(string userId) => SetUserId(userId);

        protected override void Log(LogLevel level, string message, Option<Exception> exception)
        {
            SentrySdk.AddBreadcrumb(message, level: ToBreadcrumbLevel(level));
            exception
                .Filter(_ => level == LogLevel.Error)
                .MatchSome(e => SentrySdk.CaptureException(e));
        }

        /// <summary>
        /// The hidden info is kept out of the printed log: it goes only where LogWithoutPrint sends it.
        /// </summary>
        public override void Report(object target, Exception e, string additionalInfo, Option<string> hiddenInfo)
        {
            hiddenInfo.MatchSome(info => LogWithoutPrint(CreateLogMessage(GetTargetTag(target), LogLevel.Error, info, Option.None<Exception>())));
            Report(target, e, additionalInfo);
        }

        /// <summary>
        /// Writes the report into the log folder, replacing the previous one.
        /// </summary>
        protected void SaveReport()
        {
            Directory.CreateDirectory(LogDirectoryPath);
            File.WriteAllText(Path.Combine(LogDirectoryPath, ReportFileName), GenerateReport(Option.None<string>()));
        }

        protected ErrorAttachmentLog GenerateReportAsAttachment(Option<string> additionalInfo)
        {
            return ErrorAttachmentLog.AttachmentWithText(GenerateReport(additionalInfo), ReportFileName);
        }

        private string GenerateReport(Option<string> additionalInfo)
        {
            var reportBuilder = new StringBuilder();
            reportBuilder.AppendLine("Date: " + DateTime.UtcNow.ToString("O"));
            additionalInfo.MatchSome(info => reportBuilder.AppendLine(info));
            AppendReportExtras(reportBuilder);
            reportBuilder.AppendLine("Log:");
            reportBuilder.Append(BuildTrace());
            return reportBuilder.ToString();
        }

        private static BreadcrumbLevel ToBreadcrumbLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return BreadcrumbLevel.Debug;
                case LogLevel.Warn:
                    return BreadcrumbLevel.Warning;
                case LogLevel.Error:
                    return BreadcrumbLevel.Error;
                default:
                    return BreadcrumbLevel.Info;
            }
        }

        // The audio player's log contract (Ralmetra.Core) goes to the same log: a report with its key and
        // value, a black-box report with its text, an event as a trace line.
        void Core.AudioPlayer.Services.ILogService.Report(Exception e, string key, string value) => Report(this, e, key, value);

        void Core.AudioPlayer.Services.ILogService.BlackBox(Exception e, string additionalInfo) => Report(this, e, additionalInfo);

        void Core.AudioPlayer.Services.ILogService.LogEvent(string tag, string message) => Trace(tag, message);

        public override void Dispose()
        {
            _sentry.Dispose();
            base.Dispose();
        }

        protected abstract void AfterFirstInit();

        protected abstract void AppendPlatformContext(SentryEvent ev);

        protected abstract void AppendReportExtras(StringBuilder reportBuilder);

        protected abstract void LogWithoutPrint(string logMessage);
    }
}

/*
 * Adapts a Sentry-based logging service to Android and exposes one shared instance through the
 * static Instance property. It supplies the base class's platform hooks: it adds a summary of each
 * external storage volume to Sentry events and to text reports, keeps log files in the app cache
 * directory, saves a report when the Android runtime raises an unhandled exception, and appends
 * device and screen details to reports. Each Log call runs the base logging first, then mirrors
 * the message to logcat and Crashlytics. ANR reports go to App Center with two text attachments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Runtime;
using Java.IO;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Crashlytics;
using Ralmetra.Droid.Exceptions;
using Ralmetra.Droid.UI;
using Ralmetra.Log;
using Ralmetra.Mobile.Common;
using Microsoft.AppCenter.Crashes;
using Optional;
using Sentry;

namespace Ralmetra.Droid
{
    public class DroidLogService : SentryLogService
    {
        /// <summary>
        /// The instance is built on the first read of Instance, and the constructor is private, so
        /// this is the only way to get one. "Ralmetra" becomes the logcat tag used in Log.
        /// </summary>
        private static readonly Lazy<ISentryLogService> InstanceLazy = new Lazy<ISentryLogService>(() => new DroidLogService("Ralmetra"));

        private readonly string _appName;
        private readonly ICrashlyticsClient _crashlyticsClient;

        private DroidLogService(string appName)
        {
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("message", nameof(appName));
            }

            _appName = appName;
            // The Crashlytics client is taken once here and receives every message passed to Log
            // and LogWithoutPrint.
            _crashlyticsClient = DroidCrashlyticsClient.Instance;
        }

        public static ISentryLogService Instance
        {
            get { return InstanceLazy.Value; }
        }

        protected override void AppendPlatformContext(SentryEvent ev)
        {
            // All volume summaries are joined into one string, so two volumes "A" and "B" give "A;
            // B".
            ev.Contexts["External storage"] = new { Value = string.Join("; ", GetExternalStorageInfos()) };
        }

        private IEnumerable<string> GetExternalStorageInfos()
        {
            // There is one entry for each element of the GetExternalFilesDirs array. A null
            // element, or a volume whose details throw, becomes "(not available)". A null array
            // leaves the list empty.
            List<string> externalsData = new List<string>();

            global::Android.App.Application.Context
                .GetExternalFilesDirs(null)
                .SomeNotNull()
                .MatchSome(directories => directories
                    .Select(directory => directory.SomeNotNull())
                    .ForEach(directory => externalsData.Add(directory.FlatMap(GetExternalStorageInfo).ValueOr("(not available)"))));

            return externalsData;
        }

        protected override string LogDirectoryPath => global::Android.App.Application.Context.CacheDir.AbsolutePath;

        protected override void AfterFirstInit()
        {
            // SaveReport runs before Handled is set, so the report is written while the exception
            // is still being raised. Setting Handled marks it as dealt with for the Android
            // runtime.
            AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
            {
                SaveReport();
                e.Handled = true;
            };
        }

        protected override void AppendReportExtras(StringBuilder reportBuilder)
        {
            reportBuilder
                .Append("Device: manufacturer=" + global::Android.OS.Build.Manufacturer + ", model=" + global::Android.OS.Build.Model + ", ")
                .Append("product=" + global::Android.OS.Build.Product + ", brand=" + global::Android.OS.Build.Brand)
                .AppendLine();

            var screenInfo = DroidScreenInfo.Instance;
            var screenSize = screenInfo.Size;
            reportBuilder.Append($"Screen info: dpi={screenInfo.DensityDpi}, width={screenSize.Width}, height={screenSize.Height}").AppendLine();

            reportBuilder.AppendLine("External storage:");

            // These are the same summaries that AppendPlatformContext sends to Sentry, written one
            // per line.
            foreach (string externalStorageInfo in GetExternalStorageInfos())
            {
                reportBuilder.AppendLine(externalStorageInfo);
            }
        }

        /// <summary>
        /// Produces text such as "&lt;path&gt;, status=mounted emulated=True removable=False
        /// freeSpace=1024/4096MB". Any exception is logged and gives None, which the caller turns
        /// into "(not available)".
        /// </summary>
        private Option<string> GetExternalStorageInfo(File directoryFile)
        {
            Option<string> data;
            try
            {
                string status = global::Android.OS.Environment.GetExternalStorageState(directoryFile);
                bool emulated = global::Android.OS.Environment.InvokeIsExternalStorageEmulated(directoryFile);
                bool removable = global::Android.OS.Environment.InvokeIsExternalStorageRemovable(directoryFile);
                string directory = directoryFile.Path;
                // When the space lookup fails, the freeSpace field reads "(unknown)".
                Option<(double free, double total)> space = GetStorageSpace(directory);
                var freeSpaceText = space.Map((space) => $"{space.free}/{space.total}MB");
                var freeSpace = freeSpaceText.ValueOr("(unknown)");

                data = Option.Some($"{directory}, status={status} {nameof(emulated)}={emulated} {nameof(removable)}={removable} {nameof(freeSpace)}={freeSpace}");
            }
            catch (Exception e)
            {
                this.LogError("GetExternalStorageInfo exception", e);
                data = Option.None<string>();
            }

            return data;
        }

        /// <summary>
        /// Bytes are block size times block count, then divided by 1024*1024 and rounded to two
        /// decimals. For example, 4096-byte blocks with 262144 available give 1073741824 bytes,
        /// which is 1024 MB. Only IllegalArgumentException is caught here; other exceptions reach
        /// the catch in GetExternalStorageInfo.
        /// </summary>
        private Option<(double free, double total)> GetStorageSpace(string path)
        {
            try
            {
                var stat = new global::Android.OS.StatFs(path);
                var availableBytes = stat.BlockSizeLong * stat.AvailableBlocksLong;
                var totalBytes = stat.BlockSizeLong * stat.BlockCountLong;
                const long convert = 1024 * 1024; // MB
                var freeSpace = Math.Round(availableBytes / (1.0 * convert), 2);
                var totalSpace = Math.Round(totalBytes / (1.0 * convert), 2);
                return Option.Some((freeSpace, totalSpace));
            }
            catch (Java.Lang.IllegalArgumentException e)
            {
                this.LogError("GetStorageSpace exception", e);
                return Option.None<(double free, double total)>();
            }
        }

        /// <summary>
        /// Goes only to Crashlytics, not to logcat.
        /// </summary>
        protected override void LogWithoutPrint(string logMessage)
        {
            _crashlyticsClient.Log(logMessage);
        }

        /// <summary>
        /// The base class logs first. Trace is written to logcat at Info level. Any level not
        /// listed reaches only the base class and skips logcat and Crashlytics.
        /// </summary>
        protected override void Log(BaseLogService.LogLevel level, string message, Option<Exception> exception)
        {
            base.Log(level, message, exception);

            switch (level)
            {
                case BaseLogService.LogLevel.Debug:
                    global::Android.Util.Log.Debug(_appName, message);
                    _crashlyticsClient.Log(message);
                    break;

                case BaseLogService.LogLevel.Warn:
                    global::Android.Util.Log.Warn(_appName, message);
                    _crashlyticsClient.Log(message);
                    break;

                case BaseLogService.LogLevel.Error:
                    global::Android.Util.Log.Error(_appName, message);
                    _crashlyticsClient.Log(message);
                    break;

                case BaseLogService.LogLevel.Trace:
                    global::Android.Util.Log.Info(_appName, message);
                    _crashlyticsClient.Log(message);
                    break;
            }
        }

        /// <summary>
        /// Null arguments throw before anything is logged. The error is logged under the target's
        /// tag, then sent to App Center with a generated report and the ANR text attached as
        /// "anr_logs.txt".
        /// </summary>
        public void SendAnrLogs(object target, AnrException exception, string anrLogs)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));
            if (anrLogs == null)
                throw new ArgumentNullException(nameof(anrLogs));

            Error(GetTargetTag(target), exception.Message, exception);
            Crashes.TrackError(exception, null, new[] { GenerateReportAsAttachment(Option.None<string>()), ErrorAttachmentLog.AttachmentWithText(anrLogs, "anr_logs.txt") });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.IoC;
using ILogService = Ralmetra.Core.AudioPlayer.Services.ILogService;

namespace Ralmetra
{
    /// <summary>
    /// The older app's flight recorder: keeps the last events (lifecycle steps, requests) and
    /// attaches them to each error report. A report goes to the app's log service (its BlackBox
    /// report); while no log service can be resolved, or sending fails, the report stays pending
    /// until SendPendingReports.
    /// </summary>
    public static class BlackBox
    {
        private const string Tag = "BlackBox";
        private const int MaxEvents = 50;
        private const int MaxPendingReports = 20;

        private static readonly Queue<string> Events = new Queue<string>();
        private static readonly Queue<(Exception Exception, string Info)> PendingReports = new Queue<(Exception Exception, string Info)>();

        public static void LogEvent(string format, params object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (Events)
            {
                Events.Enqueue(DateTime.UtcNow.ToString("HH:mm:ss.fff") + " " + message);
                if (Events.Count > MaxEvents)
                {
                    Events.Dequeue();
                }
            }
            LogService?.LogEvent(Tag, message);
        }

        /// <summary>
        /// Sends the report now when it can, else keeps it; false when it is kept.
        /// </summary>
        public static bool TrySendReport(Exception e, string additionalInfo)
        {
            var report = (e, additionalInfo + Environment.NewLine + "Events:" + Environment.NewLine + RecentEvents());
            if (Send(report))
            {
                return true;
            }
            lock (PendingReports)
            {
                PendingReports.Enqueue(report);
                if (PendingReports.Count > MaxPendingReports)
                {
                    PendingReports.Dequeue();
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the kept reports in order; those that still cannot be sent stay kept.
        /// </summary>
        public static int SendPendingReports()
        {
            (Exception Exception, string Info)[] reports;
            lock (PendingReports)
            {
                reports = PendingReports.ToArray();
                PendingReports.Clear();
            }
            var unsent = reports.SkipWhile(Send).ToList();
            lock (PendingReports)
            {
                var later = PendingReports.ToArray();
                PendingReports.Clear();
                foreach (var report in unsent.Concat(later))
                {
                    PendingReports.Enqueue(report);
                }
            }
            return reports.Length - unsent.Count;
        }

        private static string RecentEvents()
        {
            lock (Events)
            {
                return string.Join(Environment.NewLine, Events);
            }
        }

        private static bool Send((Exception Exception, string Info) report)
        {
            var logService = LogService;
            if (logService == null)
            {
                return false;
            }
            try
            {
                logService.BlackBox(report.Exception, report.Info);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static ILogService LogService
        {
            get
            {
                try
                {
                    return IoCContainer.Instance?.Resolve<ILogService>();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}

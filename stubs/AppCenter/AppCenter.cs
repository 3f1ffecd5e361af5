// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (crash and usage reporting service):
// keeps the settings it is given and sends nothing; a tracked error goes nowhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose = 2, Debug, Info, Warn, Error, Assert, None = 99 }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;
        public static bool Configured { get; private set; }
        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services) => Configured = true;

        public static void SetUserId(string userId) => UserId = userId;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        private ErrorAttachmentLog(string text, string fileName)
        {
            Text = text;
            FileName = fileName;
        }

        public string Text { get; }
        public string FileName { get; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog(text, fileName);
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
        }
    }
}

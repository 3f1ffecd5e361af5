/*
 * Declares logging calls: tagged debug, warning and event messages, plus exception reports with a
 * key and value or extra text.
 */
using System;

namespace Ralmetra.Core.AudioPlayer.Services
{
    public interface ILogService
    {
        void Debug(string tag, string message);

        void Warning(string tag, string message);

        void Report(Exception e, string key, string value);

        void BlackBox(Exception e, string additionalInfo = "");

        void LogEvent(string tag, string message);
    }
}

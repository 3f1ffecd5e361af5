/*
 * Declares a reading session that measures time and words read. Its calls cover the start of
 * timing, entry into a chapter with its total word count, a page's word range with that page's
 * time, and progress reports as a book percent. UpdateWordCount returns a Task of bool, and its
 * rawValues flag is passed through with each update.
 */
using System;
using System.Threading.Tasks;

namespace Ralmetra.Viewer
{
    public interface IViewerReadingSessionManager
    {
        TimeSpan CurrentSessionTimeSpent { get; }
        int CurrentSessionWordsRead { get; }
        bool IsStarted { get; }
        Task StartMeasuringTime();
        void EnteredChapter(short chapterIndex, int totalWordCount);
        Task<bool> UpdateWordCount(int firstWordIndex, int lastWordIndex, TimeSpan prevPageTime, bool rawValues);
        Task UpdateReadingSession(int bookProgressPercent);
        Task FinishReadingSession(int bookProgressPercent);
    }
}

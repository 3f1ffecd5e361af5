/*
 * Declares a progress tracker that is fed a chapter index, a first and last word index and the
 * session's read time per check. It keeps the last chapter and region as options, and it can be
 * reset or asked to save a percent.
 */
using System;
using Ralmetra.Core.Comm.Unlimited;
using Optional;

namespace Ralmetra.Viewer
{
    public interface IViewerBookProgressTracker
    {
        TimeSpan MinTimeToStartProgressTracking { get; }
        int ConsecutiveWordsRead { get; }
        Option<int> LastChapterIndex { get; }
        Option<TextRegion> LastReportedRegion { get; }
        Option<TimeSpan> EstimatedMinTimeToReadWholeBook { get; }
        bool CheckProgress(int chapterIndex, int firstWordIndex, int lastWordIndex, TimeSpan currSessionReadTime);
        void Reset();
        void SaveProgress(int percent);
    }
}

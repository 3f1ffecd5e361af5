using System;

namespace Ralmetra.Core.Comm.Utils
{
    /// <summary>
    /// Reading progress is a percentage: values the server or the reader send outside 0..100 are
    /// clamped to it.
    /// </summary>
    public static class ProgressExtensions
    {
        public static int AdjustProgress(this int progress) => Math.Min(100, Math.Max(0, progress));

        public static int AdjustProgress(this short progress) => ((int)progress).AdjustProgress();
    }
}

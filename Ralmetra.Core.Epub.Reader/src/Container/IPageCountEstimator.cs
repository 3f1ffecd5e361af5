using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Selects fixed constants or dynamic measurement for page estimation.
    /// </summary>
    public enum PageEstimation
    {
        Consts,
        Dynamic
    }

    // if there is some new condition that will implement a completely diffferent mechanism to determine page counts
    // it should inherit IPageCountEstimator
    public interface IPageCountEstimator : IDisposable
    {
        void UpdateEstimation(IChapter changed);
        /// <summary>
        /// Estimates made under the old layout are discarded.
        /// </summary>
        void Reset(ConfigChangedEventArgs args);

        int TotalPages { get; }
        int GetChapterPages(IChapter c);
        int GetChapterStartPage(IChapter c);

        EpubPosition GetPositionForPage(int page);
        EpubPosition GetPositionForPercent(double percent);

        IChapter GetChapterForPage(int page);
        IChapter GetChapterForPercent(double percent);
        int GetPercentForPosition(IChapter c, int offsetInChapter);

        /// <summary>
        /// Passes the new total page count, as an int.
        /// </summary>
        event Action<int> OnEstimationChanged;
    }
}

using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Epub;

/// <summary>
/// The book's constant-length page estimate, which also tells the page info of one chapter.
/// </summary>
public class ExtendedPageEstimator : IExtendedPageEstimator
{
    private readonly ConstBookLengthPageEstimator _estimator;

    public ExtendedPageEstimator(ConstBookLengthPageEstimator estimator)
    {
        _estimator = estimator ?? throw new ArgumentNullException(nameof(estimator));
    }

    public ConstBookLengthPageEstimator.ChapterPageInfo ChapterPageInfo(IChapter chapter) => _estimator.GetChapterPageInfo(chapter);

    public void UpdateEstimation(IChapter changed) => _estimator.UpdateEstimation(changed);

    public void Reset(ConfigChangedEventArgs args) => _estimator.Reset(args);

    public int TotalPages => _estimator.TotalPages;

    public int GetChapterPages(IChapter c) => _estimator.GetChapterPages(c);

    public int GetChapterStartPage(IChapter c) => _estimator.GetChapterStartPage(c);

    public EpubPosition GetPositionForPage(int page) => _estimator.GetPositionForPage(page);

    public EpubPosition GetPositionForPercent(double percent) => _estimator.GetPositionForPercent(percent);

    public IChapter GetChapterForPage(int page) => _estimator.GetChapterForPage(page);

    public IChapter GetChapterForPercent(double percent) => _estimator.GetChapterForPercent(percent);

    public int GetPercentForPosition(IChapter c, int offsetInChapter) => _estimator.GetPercentForPosition(c, offsetInChapter);

    public event Action<int> OnEstimationChanged
    {
        add => _estimator.OnEstimationChanged += value;
        remove => _estimator.OnEstimationChanged -= value;
    }

    public void Dispose() => _estimator.Dispose();
}

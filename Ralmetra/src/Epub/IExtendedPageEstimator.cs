/*
 * Disposable page-count estimator that also reports page info for a single chapter.
 */
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Epub;

public interface IExtendedPageEstimator : IPageCountEstimator, IDisposable
{
    ConstBookLengthPageEstimator.ChapterPageInfo ChapterPageInfo(IChapter chapter);
}

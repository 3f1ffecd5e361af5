/*
 * Extends the EPUB container with a page estimator, Clear, disposal and chapter lookup by href,
 * which yields none for an unmatched href.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Optional;

namespace Ralmetra.Epub
{
    public interface IExtendedEpubContainer : IEpubContainer, IDisposable
    {
        IExtendedPageEstimator ExtendedPageEstimator { get; }

        void Clear();

        Option<IChapter> FindChapterByHref(string href);
    }
}

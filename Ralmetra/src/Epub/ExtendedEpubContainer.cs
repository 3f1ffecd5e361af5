using Optional;
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Epub;

/// <summary>
/// An opened EPUB book (Ralmetra.Core.Epub.Reader's container over the book's zip) with the page estimate per chapter
/// and a Clear that lets go of the book's file.
/// </summary>
public class ExtendedEpubContainer : EpubContainer, IExtendedEpubContainer
{
    public ExtendedEpubContainer(IBookData bookData)
        : base(bookData, PageEstimation.Consts)
    {
        ExtendedPageEstimator = new ExtendedPageEstimator((ConstBookLengthPageEstimator)Estimator);
    }

    public IExtendedPageEstimator ExtendedPageEstimator { get; }

    public void Clear()
    {
        Dispose();
    }

    public Option<IChapter> FindChapterByHref(string href)
    {
        return GetChapterByHref(href).SomeNotNull();
    }
}

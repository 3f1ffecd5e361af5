/*
 * Searches chapters for text, pushing each EpubSearchResult to an observer and taking a
 * cancellation token.
 */
namespace Ralmetra.Epub
{
    public interface IEpubSearchEngine
    {
        Task SearchInEbook(Core.Epub.Reader.Container.IChapter[] chapters, string searchText, IObserver<EpubSearchResult> obs, CancellationToken token);
    }
}

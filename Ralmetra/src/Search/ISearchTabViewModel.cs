/*
 * Pairs the search and search details view models with a flag for showing the details.
 */
namespace Ralmetra.Search
{
    public interface ISearchTabViewModel : IDisposable
    {
        ISearchViewModel Search { get; }
        ISearchDetailsViewModel SearchDetails { get; }
        bool ShowSearchDetailsView { get; }
    }
}

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// A line between two groups of results.
    /// </summary>
    public interface ISearchResultSeparatorItem : ISearchItem
    {
    }
}

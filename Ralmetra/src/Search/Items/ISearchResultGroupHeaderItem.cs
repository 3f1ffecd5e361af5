namespace Ralmetra.Search.Items
{
    /// <summary>
    /// The heading of a group of results (books, authors, series...).
    /// </summary>
    public interface ISearchResultGroupHeaderItem : ISearchTextItem
    {
    }
}

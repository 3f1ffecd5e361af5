namespace Ralmetra.Search.Items
{
    /// <summary>
    /// The heading over the recent search phrases.
    /// </summary>
    public interface IRecentlySearchedHeaderItem : ISearchTextItem
    {
    }
}

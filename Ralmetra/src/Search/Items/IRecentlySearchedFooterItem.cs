namespace Ralmetra.Search.Items
{
    /// <summary>
    /// The row under the recent search phrases that clears them.
    /// </summary>
    public interface IRecentlySearchedFooterItem : ISearchTextItem
    {
    }
}

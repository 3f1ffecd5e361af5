namespace Ralmetra.Search.Items
{
    /// <summary>
    /// One row of a search list: a recent phrase, a result, a see-more link or an error.
    /// </summary>
    public interface ISearchItem
    {
    }
}

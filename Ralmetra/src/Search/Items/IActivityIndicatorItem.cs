namespace Ralmetra.Search.Items
{
    /// <summary>
    /// The row shown while more results are loading.
    /// </summary>
    public interface IActivityIndicatorItem : ISearchItem
    {
    }
}

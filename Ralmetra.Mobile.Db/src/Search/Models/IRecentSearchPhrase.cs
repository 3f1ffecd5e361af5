namespace Ralmetra.Mobile.Db.Search.Models
{
    /// <summary>
    /// A phrase the user searched for, kept for the recent searches list.
    /// </summary>
    public interface IRecentSearchPhrase
    {
        string Phrase { get; }
    }
}

namespace Ralmetra.Reader.Db.UserItems
{
    /// <summary>
    /// A quoted span of a document version (a Text_Fragment row with is_bookmark = 0).
    /// </summary>
    public interface IQuote : IDocumentLinkedItem, IUserItem, ISynchronizableItem
    {
    }
}

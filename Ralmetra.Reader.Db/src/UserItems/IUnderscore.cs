namespace Ralmetra.Reader.Db.UserItems
{
    /// <summary>
    /// An underlined span of a document version: a range only, with no name or text.
    /// </summary>
    public interface IUnderscore : IDocumentLinkedItem, IUserItem, ISynchronizableItem
    {
    }
}

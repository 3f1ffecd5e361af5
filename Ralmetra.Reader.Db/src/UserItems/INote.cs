namespace Ralmetra.Reader.Db.UserItems
{
    /// <summary>
    /// A free note: a user item with no document version.
    /// </summary>
    public interface INote : IUserItem, ISynchronizableItem
    {
    }
}

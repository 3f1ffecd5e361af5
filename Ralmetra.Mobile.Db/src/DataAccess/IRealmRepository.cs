namespace Ralmetra.Mobile.Db.DataAccess
{
    /// <summary>
    /// Marks a repository built around one open realm; IRealmFactory resolves these with that
    /// realm.
    /// </summary>
    public interface IRealmRepository
    {
    }
}

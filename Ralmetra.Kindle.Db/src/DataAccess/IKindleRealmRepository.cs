namespace Ralmetra.Kindle.Db.DataAccess
{
    /// <summary>
    /// Marks a repository built around one open Kindle realm; IKindleRealmFactory resolves these with that realm.
    /// </summary>
    public interface IKindleRealmRepository
    {
    }
}
